/*
 * Measures how different two colors look, and converts between RGB and HSV. getColorDeltaE sends
 * each rgbColor through rgbToXyz and then xyzToCIELAB, and returns the straight-line distance
 * between the two Lab points. The xyzColor and CIELABColorSpace holders carry values between those
 * steps. RGBToHSV and HSVToRGB work on plain floats and do not use those holders.
 */
using UnityEngine;

public class ColorUtils
{

	/// <summary>
	/// From: https://stackoverflow.com/questions/4754506/color-similarity-distance-in-rgba-color-space
	/// 
	/// Given two CIELAB colors, our eyes are able to discern a difference, or “just noticeable 
	/// difference,” if the ∆E76 value is above 1 but below about 2.3. Regular eyes (as opposed 
	/// to trained colorist’s eyes) probably can’t discriminate among colors when delta-E is less than about 5. 
	/// The CIE also recommended an improved delta-E metric, dE94 or (∆E*94), ignoring hue and 
	/// saturation and weighing lightness more than the other two components. 
	/// 
	/// </summary>
	public static float getColorDeltaE(rgbColor c1, rgbColor c2){
		xyzColor xyz1 = rgbToXyz(c1);
		xyzColor xyz2 = rgbToXyz(c2);
		CIELABColorSpace lab1 = xyzToCIELAB(xyz1);
		CIELABColorSpace lab2 = xyzToCIELAB(xyz2);
		// This is the ∆E76 distance. For example, Lab (50,0,0) against (53,4,0) gives sqrt(9+16) =
		// 5.
		float deltaE = Mathf.Sqrt(Mathf.Pow(lab1.l-lab2.l, 2) + 
			Mathf.Pow(lab1.a-lab2.a, 2) +  Mathf.Pow(lab1.b-lab2.b, 2));
		return deltaE;
	}

	public class xyzColor{
		public float x;
		public float y;
		public float z;

		public xyzColor(){
		}

		public xyzColor(float x, float y, float z){
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public xyzColor(xyzColor c){
			this.x = c.x;
			this.y = c.y;
			this.z = c.z;
		}

		public void Set(xyzColor c){
			this.x = c.x;
			this.y = c.y;
			this.z = c.z;
		}
	}

	public static xyzColor rgbToXyz(rgbColor c){

		float x;
		float y;
		float z;

		// Only the int channels in the 0–255 range are read here, so the rF, gF and bF fields of
		// rgbColor have no effect on the result.
		float var_r = ( c.r / 255.0f );        //R from 0 to 255
		float var_g = ( c.g / 255.0f );        //G from 0 to 255
		float var_b = ( c.b / 255.0f );        //B from 0 to 255

		// Undoes the sRGB gamma curve: values above 0.04045 use the power curve and darker values
		// use the linear segment. For example, 128/255 ≈ 0.502 becomes about 0.216.
		if ( var_r > 0.04045 ) var_r = Mathf.Pow( ( var_r + 0.055f ) / 1.055f, 2.4f );
		else                   var_r = var_r / 12.92f;
		if ( var_g > 0.04045 ) var_g = Mathf.Pow( ( var_g + 0.055f ) / 1.055f, 2.4f );
		else                   var_g = var_g / 12.92f;
		if ( var_b > 0.04045 ) var_b = Mathf.Pow( ( var_b + 0.055f ) / 1.055f, 2.4f);
		else                   var_b = var_b / 12.92f;

		// Scales to 0–100 so that white (255,255,255) gives Y = 100, which matches the reference
		// white divisors in xyzToCIELAB.
		var_r = var_r * 100;
		var_g = var_g * 100;
		var_b = var_b * 100;

		//Observer. = 2°, Illuminant = D65
		x = var_r * 0.4124f + var_g * 0.3576f + var_b * 0.1805f;
		y = var_r * 0.2126f + var_g * 0.7152f + var_b * 0.0722f;
		z = var_r * 0.0193f + var_g * 0.1192f + var_b * 0.9505f;

		return new xyzColor(x, y, z);
	}

	public class CIELABColorSpace{
		public float l;
		public float a;
		public float b;

		public CIELABColorSpace(){

		}

		public CIELABColorSpace(float l, float a, float b){
			this.l = l;
			this.a = a;
			this.b = b;
		}

		public CIELABColorSpace(CIELABColorSpace c){
			this.l = c.l;
			this.a = c.a;
			this.b = c.b;
		}

		public void Set(CIELABColorSpace c){
			this.l = c.l;
			this.a = c.a;
			this.b = c.b;
		}
	}

	public static CIELABColorSpace xyzToCIELAB(xyzColor c){
		float l;
		float a;
		float b;

		// Dividing by the D65 white point maps white to about 1 on each axis; white's x here is
		// about 95.05.
		float varX = ( c.x / 95.047f );          //ref_X =  95.047   Observer= 2°, Illuminant= D65
		float varY = ( c.y / 100.000f );          //ref_Y = 100.000
		float varZ = ( c.z / 108.883f );          //ref_Z = 108.883

		// Takes the cube root above the 0.008856 threshold and a linear slope below it, which
		// avoids the steep curve near zero. For white, all three values become 1, giving L = 100,
		// a ≈ 0 and b ≈ 0.
		if ( varX > 0.008856f ) varX = Mathf.Pow(varX,(1f/3f));
		else                    varX = ( 7.787f * varX ) + ( 16f / 116f );
		if ( varY > 0.008856f ) varY = Mathf.Pow(varY,(1f/3f));
		else                    varY = ( 7.787f * varY ) + ( 16f / 116f );
		if ( varZ > 0.008856f ) varZ = Mathf.Pow(varZ,(1f/3f));
		else                    varZ = ( 7.787f * varZ ) + ( 16f / 116f );
		
		l = (116 * varY ) - 16;
		a = 500 * ( varX - varY );
		b = 200 * ( varY - varZ );

		return new CIELABColorSpace(l, a, b);
	}

	public class rgbColor{
		
		/// <summary>
		/// The int channels (0–255) and float channels (0–1) mirror each other, and each
		/// constructor fills one set from the other.
		/// </summary>
		public int r;
		public int g;
		public int b;
		public float rF;
		public float gF;
		public float bF;
		private int hashCode;
		
		public rgbColor(){
			
		}
		
		public rgbColor(int r, int g, int b){
			// The remainder wraps values above 255; for example, 300 becomes 44.
			this.r = r % 256;
			this.g = g % 256;
			this.b = b % 256;
			initFloats();
			updateHashCode ();
		}
		
		public rgbColor(float r, float g, float b){
			this.rF = r;
			this.gF = g;
			this.bF = b;
			initInts();
			updateHashCode ();
		}
		
		public void initFloats(){
			rF = r/255f;
			gF = g/255f;
			bF = b/255f;
		}
		
		public void initInts(){
			// The cast truncates rather than rounds, so 0.5 becomes 127.
			r = (int)(rF*255);
			g = (int)(gF*255);
			b = (int)(bF*255);
		}

		public void updateHashCode(){
			// Packs the channels into 24 bits, so (1,2,3) gives 0x010203. Equals compares these
			// packed values, so call this again after changing the channel fields directly.
			hashCode = r << 16 | g << 8 | b;
		}
		
		public override bool Equals (object obj)
		{
			return hashCode == obj.GetHashCode ();
		}
		
		public override int GetHashCode ()
		{
			return hashCode;
		}
	}
	public static void RGBToHSV(float r, float g, float b, out float h, out float s, out float v)
	{    
	    // Inputs are taken as 0–1. v is the largest channel and s is the spread between the
	    // largest and smallest channels relative to v.
	    float max = Mathf.Max(new float[] { r, g, b });
	    float min = Mathf.Min(new float[] { r, g, b });
	    
		v = max;
		s = !object.Equals(max, 0f) ? (max - min) / max : 0; ;
		if (object.Equals(s, 0f)) { h = 0; }
		else
		{
			float delta = max - min;
			// The largest channel picks the hue sector. For example, (1,0.5,0) has delta 1 and r
			// is the largest, so h = 0.5 × 60 = 30.
			if (r == max) { h = (g - b) / delta; }
			else if (g == max) { h = 2 + (b - r) / delta; }
			else { h = 4 + (r - g) / delta; }
			h = h * 60f;
			// Negative hues wrap around; for example, (1,0,0.5) gives −30, which becomes 330.
			if (h < 0) { h = h + 360; }
		}
	}

	public static void HSVToRGB(float h, float s, float v, out float r, out float g, out float b)
	{
		r = g = b = 0;
		if (object.Equals(s, 0f)) { r = g = b = v; }
		else
		{
			int i = 0;
			float f, p, q, t;
			// 360 degrees is the same as 0, and folding it keeps i within 0–5 for the switch.
			if (object.Equals(h, 360f)) { h = 0; }
			h = (h / 60f);
			// i is the 60-degree sector and f is the position within it. For example, h = 90 gives
			// i = 1 and f = 0.5, so r = q = v(1 − 0.5s).
			i = (int)h;
			f = h - i;
			p = v * (1 - s);
			q = v * (1 - (s * f));
			t = v * (1 - (s * (1 - f)));

			switch (i)
			{
				case 0: r = v; g = t; b = p;
					break;
				case 1: r = q; g = v; b = p;
					break;
				case 2: r = p; g = v; b = t;
					break;
				case 3: r = p; g = q; b = v;
					break;
				case 4: r = t; g = p; b = v;
					break;
				case 5: r = v; g = p; b = q;
					break;
			}
		}
	}
}
