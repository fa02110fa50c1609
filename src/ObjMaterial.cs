/*
 * Holds one material's name, color and texture name as a value struct.
 */
using UnityEngine;

internal struct ObjMaterial
{
	public string name;
	public Color color;
	public string textureName;
}
