using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class Assembly {
	public string ldraw;
	public string lego;
	public Vector3 trans;
	public List<AssemblyPart> listParts;

	public Assembly() {
		listParts = new List<AssemblyPart>();
	}

	/// <summary>
	/// The ldraw, lego, tx, ty and tz attributes are required; if one is missing the call throws a
	/// NullReferenceException. Numbers are parsed with the invariant culture.
	/// </summary>
	public void insert(XmlNode node) {
		ldraw = node.Attributes.GetNamedItem("ldraw").InnerText.ToLower();
		lego = node.Attributes.GetNamedItem("lego").InnerText.ToLower();

		string x = node.Attributes.GetNamedItem("tx").InnerText.ToLower();
		string y = node.Attributes.GetNamedItem("ty").InnerText.ToLower();
		string z = node.Attributes.GetNamedItem("tz").InnerText.ToLower();
		trans = new Vector3(float.Parse(x, CultureInfo.InvariantCulture), float.Parse(y, CultureInfo.InvariantCulture), float.Parse(z, CultureInfo.InvariantCulture));

		// Parts are appended, so calling insert twice accumulates parts from both nodes.
		var pnodes = node.SelectNodes("Part");
		for (int j = 0; j < pnodes.Count; j++) {
			var pnode = pnodes[j];
			if (pnode.NodeType == XmlNodeType.Element) {
				AssemblyPart ap = new AssemblyPart(pnode);
				listParts.Add(ap);
			}
		}
	}
}
