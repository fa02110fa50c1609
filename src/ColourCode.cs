/// <summary>
/// Special LDraw colour codes.
/// </summary>
public enum ColourCode
{
	// LDraw's code 16: the part takes the colour of the part that places it.
	InheritingColor = 16
}
