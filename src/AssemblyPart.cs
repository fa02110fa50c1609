/*
 * Builds one part entry from an XML element: a required, lowercased ldraw attribute, an optional
 * integer color that defaults to 0, and twelve doubles read from attributes m0 to m11.
 */
using System.Xml;
using UnityEngine;

public class AssemblyPart {
	public string ldraw;
	public int color;
	public double[] m;

	public AssemblyPart(XmlNode node) {
		ldraw = node.Attributes.GetNamedItem("ldraw").InnerText.ToLower();
		color = 0;
		if (node.Attributes.GetNamedItem("color") != null) {
			string col = node.Attributes.GetNamedItem("color").InnerText;
			color = int.Parse(col);
		}

		m = new double[12];
		for (int i = 0; i < 12; i++) {
			string name = "m" + i;
			// A missing mN attribute leaves that entry at 0 instead of throwing.
			if (node.Attributes.GetNamedItem(name) == null) {
				m[i] = 0;
			} else {
				string a = node.Attributes.GetNamedItem(name).InnerText;
				m[i] = double.Parse(a, System.Globalization.CultureInfo.InvariantCulture);
			}
		}
	}
}
