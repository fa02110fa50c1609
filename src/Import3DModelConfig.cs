/*
 * Holds the settings for turning a 3D model into bricks, with defaults in the field initializers.
 * It converts them to and from a comma-separated string whose field order is fixed by the
 * constructor and ToString, not by the field declarations.
 */
using System;

public class Import3DModelConfig {
	public bool m_GenerateSteps = false;
	public bool m_GenerateSubModel = false;
	public int m_resultSize = 32;
	public int m_SkinThickness = 2;
	public int m_BaseThickness = 3;
	public bool m_MergeBricks = true;
	public bool m_FillColorsForLayers = true;
	public int m_UpDirection = 1;
	public bool m_Use1x2 = true;
	public bool m_Use1x3 = true;
	public bool m_Use1x4 = true;
	public bool m_Use1x6 = true;
	public bool m_Use1x8 = true;
	public bool m_Use2x2 = true;
	public bool m_Use2x3 = true;
	public bool m_Use2x4 = true;
	public bool m_Use2x6 = true;
	public bool m_Use2x8 = true;
	
	public Import3DModelConfig () {}

	public Import3DModelConfig (string contents) : this() {
		if (string.IsNullOrEmpty (contents)) {
			return;
		}

		string[] lineParts = contents.Split (new char[]{','});
		int index = 0;
		// Fields are read in order until the first failure: a missing part throws on the array
		// index and a bad value throws in Parse. Fields read before the failure keep their parsed
		// values and the rest keep their defaults. Example: "48,2,3,True" sets size 48, skin 2,
		// base 3 and fill colors, then stops at the fifth part.
		try {
			m_resultSize = int.Parse (lineParts[index++]);
			m_SkinThickness = int.Parse (lineParts[index++]);
			m_BaseThickness = int.Parse (lineParts[index++]);
			m_FillColorsForLayers = bool.Parse (lineParts[index++]);
			m_UpDirection = int.Parse (lineParts[index++]);
			m_MergeBricks = bool.Parse (lineParts[index++]);
			m_Use1x2 = bool.Parse (lineParts[index++]);
			m_Use1x3 = bool.Parse (lineParts[index++]);
			m_Use1x4 = bool.Parse (lineParts[index++]);
			m_Use1x6 = bool.Parse (lineParts[index++]);
			m_Use1x8 = bool.Parse (lineParts[index++]);
			m_Use2x2 = bool.Parse (lineParts[index++]);
			m_Use2x3 = bool.Parse (lineParts[index++]);
			m_Use2x4 = bool.Parse (lineParts[index++]);
			m_Use2x6 = bool.Parse (lineParts[index++]);
			m_Use2x8 = bool.Parse (lineParts[index++]);
			m_GenerateSteps = bool.Parse (lineParts[index++]);
			m_GenerateSubModel = bool.Parse (lineParts[index++]);
		} catch { }
	}

	/// <summary>
	/// Booleans are written as "True" or "False", which bool.Parse reads back, so the string
	/// constructor restores everything this method writes.
	/// </summary>
	public override string ToString() {
		string ret = m_resultSize.ToString() + ","
		           + m_SkinThickness.ToString() + ","
		           + m_BaseThickness.ToString() + ","
		           + m_FillColorsForLayers + ","
		           + m_UpDirection + ","
		           + m_MergeBricks + ","
		           + m_Use1x2 + ","
		           + m_Use1x3 + ","
		           + m_Use1x4 + ","
		           + m_Use1x6 + ","
		           + m_Use1x8 + ","
		           + m_Use2x2 + ","
		           + m_Use2x3 + ","
		           + m_Use2x4 + ","
		           + m_Use2x6 + ","
		           + m_Use2x8 + ","
		           + m_GenerateSteps + ","
		           + m_GenerateSubModel;
		return ret;
	}
}
