/*
 * Relays selections from the SBPopupListRoot to onChange and converts between a width and height
 * pair and its menu text.
 */
using UnityEngine;

public class RenderImage_ImageSize : MonoBehaviour 
{
    public delegate void VoidDelegate(SBMenuItem menuItem);
    public VoidDelegate onChange;

	// 項目が選択された場合にポップアップリストからコールバックする
	void OnSelectMenuItem(SBMenuItem menuItem)
    {
        if (onChange != null)
        {
            onChange(menuItem);
        }
	}

	// Use this for initialization
	void Start () {
        transform.GetComponent<SBPopupListRoot>().onSelectMenuItem += OnSelectMenuItem;
	}

	/// <summary>
	/// Tests with the longer side first: 480 x 640 is checked as 640:480, matches 640*3 == 480*4,
	/// and is swapped back to give "480 x 640 (3:4)". A size matching no ratio, such as 1000 x 700,
	/// gets no suffix.
	/// </summary>
	public static string getStringFromImageSize(int width, int height)
	{
		int resW, resH;
		if (width < height)
		{
			resW = height;
			resH = width;
		}else{
			resW = width;
			resH = height;
		}

		int aloW = -1;
		int aloH = -1;
		if (resW == resH)
		{
			aloW = 1;
			aloH = 1;
		}else if (resW * 3 == resH * 4)
		{
			aloW = 4;
			aloH = 3;
		}else if (resW * 9 == resH * 16)
		{
			aloW = 16;
			aloH = 9;
		}

		if (width < height)
		{
			int tmp = aloW;
			aloW = aloH;
			aloH = tmp;
		}

		if (aloW > 0)
		{
			return string.Format("{0} x {1} ({2}:{3})", width, height, aloW, aloH);
		}else{
			return string.Format("{0} x {1}", width, height);
		}
	}

	public static void getSizeFromString(string str, ref int width, ref int height)
	{
		// Splitting on '(' as well keeps the ratio out of the height: "640 x 480 (4:3)" gives "640
		// " and " 480 ", and int.Parse accepts the surrounding spaces.
		var arr = str.Split(new char[]{'x', 'X', '('});
		if (arr.Length < 2)
		{
			width = 0;
			height = 0;
			return;
		}
		width = int.Parse(arr[0]);
		height = int.Parse(arr[1]);
	}
}
