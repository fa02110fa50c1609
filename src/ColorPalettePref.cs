/*
 * Keeps a list of favorite color codes for color mode, read from and written to a comma-separated
 * string, plus a callback that fires when Notify is called.
 */
using System.Collections.Generic;

//
// Color Palette of My Favorite Colors in color mode.
//
public class ColorPalettePref
{
	public ColorPalettePref ()
	{
		myFavoriteColors = new List<int>();
	}

	public ColorPalettePref (string contents) : this()
	{
		if (string.IsNullOrEmpty (contents)) {
			return;
		}

		string[] lineParts = contents.Split (new char[]{','});
		if (lineParts.Length < 1) {
			return;
		}


		// Each part that is not an integer is skipped, so "5,x,7" gives [5,7].
		foreach (string part in lineParts) {
			try {
				myFavoriteColors.Add (int.Parse (part));
			} catch {
				continue;
			}
		}
	}

	public delegate void VoidDelegate ();

	public VoidDelegate onMyFavoriteColorsChanged;

	/// <summary>
	/// Returns the live list; edits made through it do not raise onMyFavoriteColorsChanged on their
	/// own, only Notify does.
	/// </summary>
	public List<int> MyFavoriteColors {
		get{ return myFavoriteColors;}
	}

	public void Notify () {
		if (onMyFavoriteColorsChanged != null) {
			onMyFavoriteColorsChanged ();
		}
	}

	private List<int> myFavoriteColors;


	public override string ToString ()
	{
		string ret = string.Empty;

		for (int i=0; i< myFavoriteColors.Count; i++) {
			ret+= myFavoriteColors[i] + ",";
		}

		if (ret.Length > 0) {
			return ret.Substring (0, ret.Length - 1);
		}
		
		return ret;
	}
}
