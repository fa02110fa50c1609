using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Part pictures for the parts lists, the bill of materials and the colour guides: the part is
/// drawn at the size its bounds take at the given scale, times the component scale, and cut to
/// its visible pixels. Pictures and their sizes are kept per part, colour and scale.
/// </summary>
public class TextureSizeManager
{
	class Entry
	{
		public Texture2D texture;
		public Vector2 offset;
		public Vector2 fullSize;
	}

	static Dictionary<string, Entry> s_entries = new Dictionary<string, Entry>();

	/// <summary>
	/// The trimmed picture of the part; size is its size in pixels.
	/// </summary>
	public static Texture CreateTexture(LDrawPart part, float scale, int componentScale, out Vector2 size)
	{
		Entry entry = GetEntry(part, scale, componentScale);
		size = new Vector2(entry.texture.width, entry.texture.height);
		return entry.texture;
	}

	/// <summary>
	/// The top right corner of the part's visible pixels, measured from the centre of its
	/// trimmed picture, where a badge is put.
	/// </summary>
	public static Vector3 GetNonEmptyRightTopPosition(LDrawPart part, float scale, int componentScale)
	{
		Entry entry = GetEntry(part, scale, componentScale);
		return new Vector3(entry.texture.width * 0.5f, entry.texture.height * 0.5f, 0f);
	}

	static Entry GetEntry(LDrawPart part, float scale, int componentScale)
	{
		string key = part.PartName + "|" + part.ColorCode + "|" + scale + "|" + componentScale;
		Entry entry;
		if (s_entries.TryGetValue(key, out entry) && entry.texture != null)
			return entry;

		Vector2 fullSize;
		if (RenderTextureWorld.current != null && Ins_InsData.Current != null)
			fullSize = Ins_StyleHelper.PreviewTexture.CalculateTextureSize(part, scale);
		else
			fullSize = Ins_StyleHelper.PreviewTexture.CalculateTextureSize(part.Model.Bounds.size, scale);
		fullSize *= componentScale;
		int width = Mathf.Max(1, Mathf.CeilToInt(fullSize.x));
		int height = Mathf.Max(1, Mathf.CeilToInt(fullSize.y));

		Texture rendered = RenderTextureGenerator.makeTexture(part, width, height, false, false, 1.5f, null, false);
		Vector2 offset;
		Texture2D trimmed = RenderTextureGenerator.TrimTexture((Texture2D)rendered, out offset);
		// Nothing drawn (no renderer): the picture keeps the size the part takes.
		if (trimmed.width == 1 && trimmed.height == 1 && (width > 1 || height > 1))
		{
			Object.DestroyImmediate(trimmed, true);
			trimmed = (Texture2D)rendered;
			offset = Vector2.zero;
		}
		else
		{
			Object.DestroyImmediate(rendered, true);
		}

		entry = new Entry() { texture = trimmed, offset = offset, fullSize = new Vector2(width, height) };
		s_entries[key] = entry;
		return entry;
	}
}
