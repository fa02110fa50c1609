/// <summary>
/// Colour categories in the order of ColorLibrary.IndexOfCategoryName, which gives each category
/// name of the colour table its index.
/// </summary>
public enum ColorCategoryIndex
{
	Solid = 0,
	Transparent = 1,
	Chrome = 2,
	Pearl = 3,
	Metallic = 4,
	Milky = 5,
	Glitter = 6,
	Speckle = 7,
	Rubber = 8
}
