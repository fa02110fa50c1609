/*
 * Stores a camera preset together with the rotation, pan and zoom values, compares two of them
 * with a tolerance, and round-trips them through comma text. ToString always writes six fields.
 * Each float is parsed and formatted with an explicit invariant culture, so a comma is never used
 * as the decimal separator.
 */
using UnityEngine;
using System.Globalization;

public class RenderCameraConfig {
	public RenderPref.CameraPresetT Eyesight_CameraPreset;
	public float rotationX;
	public float rotationY;
	public float panX;
	public float panY;
	public float zoomScale;

	public RenderCameraConfig( string contents ) {
		if( string.IsNullOrEmpty( contents ) ) {
			return;
		}
		
		string[] strs = contents.Split( ',' );
		// At least the preset and both rotations are needed. Pan and zoom are optional, so a
		// three-field text leaves them at 0.
		if( strs.Length < 3 ) {
			return;
		}

		{
			int i = 0;
			Eyesight_CameraPreset = (RenderPref.CameraPresetT)System.Enum.Parse( typeof(RenderPref.CameraPresetT), strs[i++]);
			rotationX = float.Parse( strs[i++], CultureInfo.InvariantCulture );
			rotationY = float.Parse( strs[i++], CultureInfo.InvariantCulture );
			if( i < strs.Length ) panX = float.Parse( strs[i++], CultureInfo.InvariantCulture );
			if( i < strs.Length ) panY = float.Parse( strs[i++], CultureInfo.InvariantCulture );
			if( i < strs.Length ) zoomScale = float.Parse( strs[i++], CultureInfo.InvariantCulture );
		}
	}
	
	/// <summary>
	/// Only the preset is taken from pref, and the view values come from the arguments.
	/// </summary>
	public RenderCameraConfig( RenderPref pref, float rotX, float rotY, float panX, float panY, float zoomScale ) {
		Eyesight_CameraPreset = pref.Eyesight_CameraPreset;
		rotationX = rotX;
		rotationY = rotY;
		this.panX = panX;
		this.panY = panY;
		this.zoomScale = zoomScale;
	}

	/// <summary>
	/// The preset must match exactly, while each float may differ by up to 0.01.
	/// </summary>
	public bool IsSame( RenderCameraConfig conf ) {
		if (Eyesight_CameraPreset != conf.Eyesight_CameraPreset) {
			return false;
		}
		if (Vertex.FastApproximately ( rotationX, conf.rotationX, 0.01f) == false) {
			return false;
		}
		if (Vertex.FastApproximately ( rotationY, conf.rotationY, 0.01f) == false) {
			return false;
		}
		if (Vertex.FastApproximately ( panX, conf.panX, 0.01f) == false) {
			return false;
		}
		if (Vertex.FastApproximately ( panY, conf.panY, 0.01f) == false) {
			return false;
		}
		if (Vertex.FastApproximately ( zoomScale, conf.zoomScale, 0.01f) == false) {
			return false;
		}
		return true;
	}

	public override string ToString ()
	{
		string str = string.Empty;
		str += this.Eyesight_CameraPreset;
		str += ","; 
		str += this.rotationX.ToString( CultureInfo.InvariantCulture );
		str += ","; 
		str += this.rotationY.ToString( CultureInfo.InvariantCulture );
		str += ","; 
		str += this.panX.ToString( CultureInfo.InvariantCulture );
		str += ","; 
		str += this.panY.ToString( CultureInfo.InvariantCulture );
		str += ","; 
		str += this.zoomScale.ToString( CultureInfo.InvariantCulture );
		return str;
	}
	
	
}
