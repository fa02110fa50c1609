/*
 * Reads a bone's refID and a comma-separated list of twelve numbers into a Matrix4x4. The first
 * nine numbers fill the upper-left 3x3 block row by row, and the last three fill the translation
 * column.
 */
using System.Xml;
using UnityEngine;

public class Bone {
	public int refID;
	public Matrix4x4 transformation;

	public Bone(XmlNode node) {
		refID = int.Parse(node.Attributes.GetNamedItem("refID").InnerText);
		string m = node.Attributes.GetNamedItem("transformation").InnerText;
		string[] ma = m.Split(',');

		transformation = new Matrix4x4();
		transformation.m00 = float.Parse(ma[0]);
		transformation.m01 = float.Parse(ma[1]);
		transformation.m02 = float.Parse(ma[2]);

		transformation.m10 = float.Parse(ma[3]);
		transformation.m11 = float.Parse(ma[4]);
		transformation.m12 = float.Parse(ma[5]);

		transformation.m20 = float.Parse(ma[6]);
		transformation.m21 = float.Parse(ma[7]);
		transformation.m22 = float.Parse(ma[8]);

		transformation.m03 = float.Parse(ma[9]);
		transformation.m13 = float.Parse(ma[10]);
		transformation.m23 = float.Parse(ma[11]);

		// new Matrix4x4() starts all zero, so m33 must be set to 1 to make an affine matrix; m30
		// to m32 stay 0.
		transformation.m33 = 1;
	}
}
