/*
 * Copies the background and lighting fields of a RenderPref into a snapshot that can be written
 * back with ApplyToRenderPref, compared, and saved as comma text. ToString writes eight fields and
 * the string constructor reads them back in the same order. Enums are written by name, read with
 * Enum.Parse, and floats are formatted under the invariant culture. A null or empty text, or fewer
 * than three fields, leaves every field at its default.
 */
using UnityEngine;
using System.Globalization;
using System.Threading;

public class RenderBackgroundAndLightConfig {
	private RenderPref.BackgroundT Eyesight_BackgroundType;
	private Color Eyesight_FloorColor;
	private RenderPref.LightT_Eyesight Eyesight_LightType;
	private RenderPref.LightPositionT Eyesight_LightPositoinType;
	private float Eyesight_LightRotX;
	private float Eyesight_LightRotY;
	private float Eyesight_LightIntensity;
	private bool Eyesight_IsFloorTransShadow;


	public RenderBackgroundAndLightConfig( string contents ) {
		if( string.IsNullOrEmpty( contents ) ) {
			return;
		}
		
		string[] strs = contents.Split( ',' );
		if( strs.Length < 3 ) {
			return;
		}

		// Colours and floats are read under the invariant culture, as ToString writes them, so a
		// comma decimal separator never splits a field.
		CultureInfo prevCulture = Thread.CurrentThread.CurrentCulture;
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		try {
			int i = 0;
			// The field order must match ToString exactly, because each value is read by position.
			this.Eyesight_BackgroundType = (RenderPref.BackgroundT)System.Enum.Parse( typeof(RenderPref.BackgroundT), strs[i++]);
			this.Eyesight_FloorColor = MyColorUtil.ParseStringToColor( strs[i++] );
			this.Eyesight_LightType = (RenderPref.LightT_Eyesight)System.Enum.Parse( typeof(RenderPref.LightT_Eyesight), strs[i++]);
			this.Eyesight_LightPositoinType = (RenderPref.LightPositionT)System.Enum.Parse(typeof(RenderPref.LightPositionT), strs[i++]);
			this.Eyesight_LightRotX = float.Parse( strs[i++] );
			this.Eyesight_LightRotY = float.Parse( strs[i++] );
			this.Eyesight_LightIntensity = float.Parse( strs[i++] );
			this.Eyesight_IsFloorTransShadow = bool.Parse( strs[i++] );
		} finally {
			Thread.CurrentThread.CurrentCulture = prevCulture;
		}

	}

	public RenderBackgroundAndLightConfig( RenderPref pref ) {
		Eyesight_BackgroundType = pref.Eyesight_BackgroundType;
		Eyesight_FloorColor = pref.Eyesight_FloorColor;
		Eyesight_LightType = pref.Eyesight_LightType;
		Eyesight_LightPositoinType = pref.Eyesight_LightPositoinType;
		Eyesight_LightRotX = pref.Eyesight_LightRotX;
		Eyesight_LightRotY = pref.Eyesight_LightRotY;
		Eyesight_LightIntensity = pref.Eyesight_LightIntensity;
		Eyesight_IsFloorTransShadow = pref.Eyesight_IsFloorTransShadow;
	}

	public void ApplyToRenderPref( RenderPref pref ) {
		pref.Eyesight_BackgroundType = Eyesight_BackgroundType;
		pref.Eyesight_FloorColor = Eyesight_FloorColor;
		pref.Eyesight_LightType = Eyesight_LightType;
		pref.Eyesight_LightPositoinType = Eyesight_LightPositoinType;
		pref.Eyesight_LightRotX = Eyesight_LightRotX;
		pref.Eyesight_LightRotY = Eyesight_LightRotY;
		pref.Eyesight_LightIntensity = Eyesight_LightIntensity;
		pref.Eyesight_IsFloorTransShadow = Eyesight_IsFloorTransShadow;
	}

	/// <summary>
	/// Every field is compared exactly, including the floats. The overload that takes a RenderPref
	/// allows a small difference on the rotations instead.
	/// </summary>
	public bool IsSame( RenderBackgroundAndLightConfig conf ) {
		if( Eyesight_BackgroundType != conf.Eyesight_BackgroundType ) {
			return false;
		}
		if( Eyesight_FloorColor != conf.Eyesight_FloorColor ) {
			return false;
		}
		if( Eyesight_IsFloorTransShadow != conf.Eyesight_IsFloorTransShadow ) {
			return false;
		}
		if( Eyesight_LightIntensity != conf.Eyesight_LightIntensity ) {
			return false;
		}
		if( Eyesight_LightPositoinType != conf.Eyesight_LightPositoinType ) {
			return false;
		}
		if( Eyesight_LightRotX != conf.Eyesight_LightRotX ) {
			return false;
		}
		if( Eyesight_LightRotY != conf.Eyesight_LightRotY ) {
			return false;
		}
		if( Eyesight_LightType != conf.Eyesight_LightType ) {
			return false;
		}
		return true;
	}

	public bool IsSame( RenderPref pref ) {
		if( Eyesight_BackgroundType != pref.Eyesight_BackgroundType ) {
			return false;
		}
		if( Eyesight_FloorColor != pref.Eyesight_FloorColor ) {
			return false;
		}
		if( Eyesight_IsFloorTransShadow != pref.Eyesight_IsFloorTransShadow ) {
			return false;
		}
		if( Eyesight_LightIntensity != pref.Eyesight_LightIntensity ) {
			return false;
		}
		if( Eyesight_LightPositoinType != pref.Eyesight_LightPositoinType ) {
			return false;
		}
		// The rotations may differ by up to 0.001 and still count as the same, but intensity must
		// match exactly.
		if( Vertex.FastApproximately( Eyesight_LightRotX, pref.Eyesight_LightRotX, 0.001f ) == false ) {
			return false;
		}
		if( Vertex.FastApproximately( Eyesight_LightRotY, pref.Eyesight_LightRotY, 0.001f ) == false ) {
			return false;
		}

		if( Eyesight_LightType != pref.Eyesight_LightType ) {
			return false;
		}
		return true;
	}

	public override string ToString ()
	{
		CultureInfo prevCulture = Thread.CurrentThread.CurrentCulture;
		// Switching to the invariant culture makes the float concatenations below write '.'
		// decimals, so a value like 1.5 stays one field instead of splitting at a comma.
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		string str = string.Empty;
		str += this.Eyesight_BackgroundType;
		str += ","; 
		str += MyColorUtil.ColorToString( Eyesight_FloorColor );
		str += ","; 
		str += this.Eyesight_LightType;
		str += ","; 
		str += this.Eyesight_LightPositoinType;
		str += ","; 
		str += this.Eyesight_LightRotX;
		str += ","; 
		str += this.Eyesight_LightRotY;
		str += ","; 
		str += this.Eyesight_LightIntensity;
		str += ","; 
		str += this.Eyesight_IsFloorTransShadow;
		Thread.CurrentThread.CurrentCulture = prevCulture;
		return str;
	}


}
