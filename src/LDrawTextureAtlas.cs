using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One texture holding every decal image of a model (its "0 PE_TEX_INFO" lines), laid out in rows
/// with each image's padding. Each LDrawTextureInfo learns its place in the atlas, so the UVs it
/// gives point into this texture.
/// </summary>
public class LDrawTextureAtlas
{
	// Rows wrap at this width, so a model with many decals gets a taller atlas, not a wider one.
	private const int MaxRowWidth = 4096;

	private List<LDrawTextureInfo> m_textureInfos;

	private Texture2D m_atlasTexture;

	private Dictionary<int, Material> m_materials = new Dictionary<int, Material>();

	private Dictionary<int, Material> m_materialsForIns = new Dictionary<int, Material>();

	private LDrawTextureAtlas(List<LDrawTextureInfo> textureInfos)
	{
		this.m_textureInfos = textureInfos;
	}

	public Texture2D AtlasTexture
	{
		get
		{
			return this.m_atlasTexture;
		}
	}

	/// <summary>
	/// Lays the images out left to right in rows and copies them in. Returns null when no image
	/// could be read.
	/// </summary>
	public static LDrawTextureAtlas Create(List<LDrawTextureInfo> textureInfos)
	{
		int count = textureInfos.Count;
		int[] startX = new int[count];
		int[] startY = new int[count];
		int x = 0;
		int y = 0;
		int rowHeight = 0;
		int totalWidth = 0;
		for (int i = 0; i < count; i++)
		{
			int width;
			int height;
			textureInfos[i].CalculateTotalTextureSize(out width, out height);
			if (x > 0 && x + width > MaxRowWidth)
			{
				y += rowHeight;
				x = 0;
				rowHeight = 0;
			}
			startX[i] = x;
			startY[i] = y;
			x += width;
			rowHeight = Mathf.Max(rowHeight, height);
			totalWidth = Mathf.Max(totalWidth, x);
		}
		int totalHeight = y + rowHeight;
		if (totalWidth == 0 || totalHeight == 0)
		{
			return null;
		}
		Color[] atlasColors = new Color[totalWidth * totalHeight];
		for (int i = 0; i < atlasColors.Length; i++)
		{
			atlasColors[i] = Color.clear;
		}
		for (int i = 0; i < count; i++)
		{
			textureInfos[i].ApplyToAtlas(atlasColors, startX[i], startY[i], totalWidth, totalHeight);
		}
		LDrawTextureAtlas atlas = new LDrawTextureAtlas(textureInfos);
		atlas.m_atlasTexture = new Texture2D(totalWidth, totalHeight, TextureFormat.RGBA32, true);
		atlas.m_atlasTexture.wrapMode = TextureWrapMode.Clamp;
		atlas.m_atlasTexture.SetPixels(atlasColors);
		atlas.m_atlasTexture.Apply(true);
		return atlas;
	}

	private Material getMaterial(Dictionary<int, Material> cache, int colorCode, Material baseMaterial)
	{
		Material material;
		if (cache.TryGetValue(colorCode, out material) && material != null)
		{
			return material;
		}
		material = new Material(baseMaterial);
		material.mainTexture = this.m_atlasTexture;
		cache[colorCode] = material;
		return material;
	}

	/// <summary>
	/// The colour's material with the atlas as its texture, made once per colour.
	/// </summary>
	public Material GetMaterial(int colorCode, Material baseMaterial)
	{
		return this.getMaterial(this.m_materials, colorCode, baseMaterial);
	}

	/// <summary>
	/// As GetMaterial, for the instruction renderer's own materials.
	/// </summary>
	public Material GetMaterialForIns(int colorCode, Material baseMaterial)
	{
		return this.getMaterial(this.m_materialsForIns, colorCode, baseMaterial);
	}

	/// <summary>
	/// Puts the textured models, and every model their parts place, into the set of models written
	/// into a file with its parts library, each file name once.
	/// </summary>
	public static void ReplaceModelWithAtlasForWeb(HashSet<LDrawModel> atlasModels, HashSet<LDrawModel> models)
	{
		HashSet<string> names = new HashSet<string>();
		foreach (LDrawModel model in models)
		{
			if (model.FileName != null)
			{
				names.Add(LDrawPathLibrary.extractFileNameFromPath(model.FileName.ToLower()));
			}
		}
		List<LDrawModel> queue = new List<LDrawModel>(atlasModels);
		while (queue.Count != 0)
		{
			LDrawModel model = queue[0];
			queue.RemoveAt(0);
			if (models.Contains(model))
			{
				continue;
			}
			models.Add(model);
			foreach (LDrawPart part in model.SubLDrawPartsList)
			{
				if (part.PartName == null || part.Model == null)
				{
					continue;
				}
				if (names.Add(LDrawPathLibrary.extractFileNameFromPath(part.PartName.ToLower())))
				{
					queue.Add(part.Model);
				}
			}
		}
	}
}
