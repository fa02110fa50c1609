using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the textures of steps, submodels and parts through the render world of the scene, and
/// the render targets the renders draw into. Without a render world a texture of the asked size
/// is returned blank.
/// </summary>
public class RenderTextureGenerator
{
	static Dictionary<string, Texture2D> s_partTextureCache = new Dictionary<string, Texture2D>();

	public static RenderTexture generateRenderTexture(int width, int height, int antiAliasing, int depth)
	{
		RenderTexture renderTexture = new RenderTexture(Mathf.Max(1, width), Mathf.Max(1, height), depth);
		renderTexture.antiAliasing = Mathf.Max(1, antiAliasing);
		return renderTexture;
	}

	/// <summary>
	/// The picture of the model of step as built up to step; the bricks of the step are
	/// highlighted when highlightBricksInStep is set. newCameraControlInfo gets the camera the
	/// render made when it had to make one, else null.
	/// </summary>
	public static Texture makeTexture(LDrawStep step, int width, int height, CameraControlInfo cameraControlInfo, out CameraControlInfo newCameraControlInfo,
		bool highlightBricksInStep, bool fitCameraToStep, bool drawEdge, int componentScale,
		bool highlightSelectingBrick = false, bool adjustCameraToShowAllNewBricks = true)
	{
		newCameraControlInfo = null;
		if (RenderTextureWorld.current == null || step == null)
			return blankTexture(width, height);
		return RenderTextureWorld.current.RenderGameWorldToRenderTexture(step.ParentModel, width, height, cameraControlInfo, out newCameraControlInfo,
			drawEdge, highlightBricksInStep, step, fitCameraToStep, false, componentScale, highlightSelectingBrick, adjustCameraToShowAllNewBricks);
	}

	/// <summary>
	/// The picture of one part. With useCache the texture is kept per part, colour, size and
	/// camera, and the same texture is handed out again.
	/// </summary>
	public static Texture makeTexture(LDrawPart part, int width, int height, bool drawEdge, bool useSameScale, float partScale, CameraControlInfo cameraControlInfo, bool useCache = true)
	{
		string key = null;
		if (useCache && part != null)
		{
			key = part.PartName + "|" + part.ColorCode + "|" + width + "x" + height + "|" + drawEdge + "|" + useSameScale + "|" + partScale
				+ "|" + (cameraControlInfo == null ? string.Empty : cameraControlInfo.WriteToString());
			Texture2D cached;
			if (s_partTextureCache.TryGetValue(key, out cached) && cached != null)
				return cached;
		}

		Texture2D texture = blankTexture(width, height);
		if (RenderTextureWorld.current != null && part != null)
			RenderTextureWorld.current.RenderGameWorldToRenderTexture(part, cameraControlInfo, texture, drawEdge, null, useSameScale, partScale);

		if (key != null)
			s_partTextureCache[key] = texture;
		return texture;
	}

	/// <summary>
	/// The picture of a whole submodel; newCameraControlInfo gets the camera the render made when
	/// it had to make one, else null.
	/// </summary>
	public static Texture makeTextureForSubModelPreview(LDrawModel model, int width, int height, CameraControlInfo cameraControlInfo, out CameraControlInfo newCameraControlInfo)
	{
		newCameraControlInfo = null;
		if (RenderTextureWorld.current == null || model == null)
			return blankTexture(width, height);
		return RenderTextureWorld.current.RenderGameWorldToRenderTexture(model, width, height, cameraControlInfo, out newCameraControlInfo, false);
	}

	/// <summary>
	/// Cuts the texture down to the rectangle of its pixels that are not fully transparent;
	/// offset is that rectangle's lower left corner in the original. A fully transparent texture
	/// gives a 1 by 1 texture and a zero offset.
	/// </summary>
	public static Texture2D TrimTexture(Texture2D texture, out Vector2 offset)
	{
		int width = texture.width;
		int height = texture.height;
		Color[] pixels = texture.GetPixels();
		int xMin = width, yMin = height, xMax = -1, yMax = -1;
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				if (pixels[y * width + x].a > 0f)
				{
					if (x < xMin) xMin = x;
					if (x > xMax) xMax = x;
					if (y < yMin) yMin = y;
					if (y > yMax) yMax = y;
				}
			}
		}

		if (xMax < 0)
		{
			offset = Vector2.zero;
			Texture2D empty = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			empty.SetPixel(0, 0, Color.clear);
			empty.Apply();
			return empty;
		}

		int trimmedWidth = xMax - xMin + 1;
		int trimmedHeight = yMax - yMin + 1;
		Color[] trimmedPixels = new Color[trimmedWidth * trimmedHeight];
		for (int y = 0; y < trimmedHeight; y++)
		{
			for (int x = 0; x < trimmedWidth; x++)
			{
				trimmedPixels[y * trimmedWidth + x] = pixels[(y + yMin) * width + (x + xMin)];
			}
		}
		Texture2D trimmed = new Texture2D(trimmedWidth, trimmedHeight, TextureFormat.ARGB32, false);
		trimmed.SetPixels(trimmedPixels);
		trimmed.Apply();
		offset = new Vector2(xMin, yMin);
		return trimmed;
	}

	static Texture2D blankTexture(int width, int height)
	{
		int w = Mathf.Max(1, width);
		int h = Mathf.Max(1, height);
		Texture2D texture = new Texture2D(w, h, TextureFormat.ARGB32, false);
		Color[] pixels = new Color[w * h];
		for (int i = 0; i < pixels.Length; i++)
			pixels[i] = Color.clear;
		texture.SetPixels(pixels);
		texture.Apply();
		return texture;
	}
}
