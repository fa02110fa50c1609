/*
 * Quadrilateral primitive read from and written to a type-4 line that holds a color and four
 * corner points. Parsing stores the corners in reverse order with z negated, then may swap one
 * pair so the corners wind the same way. writeToBuilder undoes the reversal and the negation on
 * output, and invert reverses the order to flip the winding.
 */
using UnityEngine;
using System;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

public class LDrawQuad : LDrawPrimitive
{
	public LDrawQuad(): base()
	{
		vertices = new Vector3[4];
	}
	
	public LDrawQuad( LDrawQuad original ): base( original )
	{
	}
	
	public override bool initWithLine( string line )
	{
		if( null == line )
			return false;
		
		// Tokens must be separated by single spaces, and there must be at least 14. split[1] is
		// the color and split[2] to split[13] are the corners, with the last corner landing in
		// vertices[0].
		string[] split = line.Split( new char[] {' '} );
		colorCode = StudioColor.parseColorCodeFromString( split[1] );
		
		Vector3 v;
		v = new Vector3( parseFloat( split[11] ), parseFloat( split[12] ), -parseFloat( split[13] ) );
		vertices[0] = v;
		v = new Vector3( parseFloat( split[8] ), parseFloat( split[9] ), -parseFloat( split[10] ) );
		vertices[1] = v;
		v = new Vector3( parseFloat( split[5] ), parseFloat( split[6] ), -parseFloat( split[7] ) );
		vertices[2] = v;
		v = new Vector3( parseFloat( split[2] ), parseFloat( split[3] ), -parseFloat( split[4] ) );
		vertices[3] = v;
		{
			// The cross products give the normals at corners 0, 2 and 3. A negative dot product
			// between two of them means the corners do not wind the same way there, so one pair of
			// vertices is swapped.
			Vector3 A = vertices[1] - vertices[0];
			Vector3 B = vertices[3] - vertices[0];
			Vector3 C = vertices[3] - vertices[2];
			Vector3 D = vertices[1] - vertices[2];
			Vector3 E = vertices[0] - vertices[3];
			Vector3 F = vertices[2] - vertices[3];
			
			Vector3 N1 = Vector3.Cross( A, B );
			Vector3 N3 = Vector3.Cross( C, D );
			Vector3 N4 = Vector3.Cross( E, F );
			
			if( Vector3.Dot( N1, N4 ) < 0.0f )
			{
				// swap to the other essential rule: N3 * N4 > 0
				Vector3 temp = vertices[2];
				vertices[2] = vertices[3];
				vertices[3] = temp;
			}
			else if( Vector3.Dot( N3, N4 ) < 0.0f )
			{
				// swap to the other essential rule: N1 * N4 > 0
				Vector3 temp = vertices[1];
				vertices[1] = vertices[2];
				vertices[2] = temp;
			}
		}
		
		return true;
	}
	
	public override void invert()
	{
		Vector3 tmp = vertices[3];
		vertices[3] = vertices[0];
		vertices[0] = tmp;
		
		tmp = vertices[2];
		vertices[2] = vertices[1];
		vertices[1] = tmp;
	}
	
	public override void writeToBuilder( bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null )
	{
		// A negative code is written as 0x2 followed by the color's RGB hex, which replaces the BL
		// id chosen through withBLId.
		string colorStr = string.Empty + colorCode;
		if( withBLId )
			colorStr = string.Empty + ColorLibrary.Instance.GetBLColorIdFromLDrawId( colorCode );
		
		if( colorCode < 0 )
			colorStr = "0x2" + ColorLibrary.Instance.GetStudioColorForLDrawCode( colorCode ).toRGBHexString();
		
		// Coordinates use three decimals and the invariant culture, so the output does not depend
		// on locale.
		stringBuilder.AppendFormat( CultureInfo.InvariantCulture, "4 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3} {8:f3} {9:f3} {10:f3} {11:f3} {12:f3}",
		                           colorStr,
		                           vertices[3].x,
		                           vertices[3].y,
		                           -vertices[3].z,
		                           vertices[2].x,
		                           vertices[2].y,
		                           -vertices[2].z,
		                           vertices[1].x,
		                           vertices[1].y,
		                           -vertices[1].z,
		                           vertices[0].x,
		                           vertices[0].y,
		                           -vertices[0].z );
	}
}
