/*
 * Base class for one parsed LDraw geometry line. It owns a vertex array and a color code, and uses
 * delegates to tell listeners when the color or the hidden flag changes. Subclasses allocate the
 * vertices, parse a text line in initWithLine and write it back in writeToBuilder, which write
 * wraps into a string. Colors are looked up from the stored code through the ColorLibrary
 * singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public abstract class LDrawPrimitive
{
	public VoidDelegate 	onColorChanged = null;
	public VoidDelegate 	onHideChanged = null;
	public LDrawPrimitiveDelegate onHideChangedWithPrimitive = null;
	
	public delegate void VoidDelegate();
	public delegate void IntDelegate( int colorCode );
	public delegate void LDrawPrimitiveDelegate( LDrawPrimitive primitive );
	
	protected Vector3[] 		vertices;
	protected int 				colorCode;
	
	protected LDrawStep 		parentStep;
	
	protected bool 				isHided = false;
	
	public abstract void invert();
	
	public int Index
	{
		get;
		set;
	}
	
	public bool IsHided
	{
		get
		{
			return isHided;
		}
		set
		{
			// Both callbacks fire on every set, even when the value is unchanged.
			isHided = value;
			if( onHideChanged != null )
				onHideChanged();
			if( onHideChangedWithPrimitive != null )
				onHideChangedWithPrimitive( this );
		}
	}
	
	public LDrawStep ParentStep
	{
		get
		{
			return parentStep;
		}
		
		set
		{
			parentStep = value;
		}
	}
	
	public Vector3[] Vertices
	{
		get
		{
			return vertices;
		}
	}
	
	public StudioColor LDrawColor
	{
		get
		{
			return ColorLibrary.Instance.GetStudioColorForLDrawCode( ColorCode );
		}
	}
	
	public Color Color
	{
		get
		{
			return ColorLibrary.Instance.GetColorForLDrawCode( ColorCode );
		}
	}
	
	public int ColorCode
	{
		get
		{
			return colorCode;
		}
		
		set
		{
			colorCode = value;
			if( onColorChanged != null )
				onColorChanged();
		}
	}
	
	/// <summary>
	/// Sets the code without invoking onColorChanged, unlike ColorCode.
	/// </summary>
	public int ColorCodeWONotification
	{
		set
		{
			colorCode = value;
		}
	}
	
	#region Methods
	/// <summary>
	/// Uses MultiplyPoint3x4, so the matrix's bottom row is ignored. Vertices are overwritten in
	/// place and must already be allocated by a subclass.
	/// </summary>
	public void applyTransform( Matrix4x4 matrix )
	{
		for( int i = 0;i < vertices.Length;i ++ )
			vertices[i] = matrix.MultiplyPoint3x4( vertices[i] );
	}
	
	string originalLine = null;
	public virtual bool initWithLine( string line )
	{
		originalLine = line;
		return true;
	}
	
	public static float parseFloat( string str )
	{
		try
		{
			// Rounds to four decimals: "1.23456" times 10000 is 12345.6, which rounds to 12346 and
			// divides back to 1.2346.
			float ret = Mathf.Round( float.Parse( str, CultureInfo.InvariantCulture ) * 10000 ) / 10000;
			return ret;
		}
		catch
		{
			// Falls back to parsing as double and narrowing to float. If that also throws, the
			// result is 0.
			try
			{
				float ret = Mathf.Round( (float)double.Parse( str, CultureInfo.InvariantCulture ) * 10000 ) / 10000;
				return ret;
			}
			catch{}
			return 0.0f;
		}
	}
	
	public static float roundFloat( float fValue, float precision = 0.00001f )
	{
		// With the default precision, 0.123456 becomes 12345.6, rounds to 12346 and returns about
		// 0.12346.
		return Mathf.Round( fValue / precision ) * precision;
	}
	
	public LDrawPrimitive()
	{
		colorCode = 16;
	}
	
	public LDrawPrimitive( LDrawPrimitive original ): this()
	{
		// Copies the vertices into a new array, so transforming the copy leaves the original
		// unchanged. The hidden flag, parent step, Index and callbacks are not copied.
		vertices = new Vector3[original.vertices.Length];
		for( int i = 0;i < vertices.Length;i ++ )
		{
			vertices[i] = original.vertices[i];
		}
		
		colorCode = original.ColorCode;
	}
	
	public virtual void hitTest( Ray pickRay, Matrix4x4 transform, Hashtable hits )
	{
		return;
	}
	
	public virtual string write( bool withBLId )
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		writeToBuilder( withBLId, sb );
		return sb.ToString();
	}
	
	public virtual void writeToBuilder( bool withBLId, System.Text.StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null )
	{
		return;
	}
	#endregion
}
