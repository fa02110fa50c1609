// Stand-in for the TextureScale script (the Unity wiki's texture scaler): scales a Texture2D's
// pixels in place, by nearest point or bilinear sampling, the rows shared out over threads, and
// applies the texture.
using System;
using System.Threading;
using UnityEngine;

public class TextureScale
{
	public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
	{
		ThreadedScale(tex, newWidth, newHeight, true);
	}

	/// <summary>
	/// In the Unity wiki script this method is private and is reached through Point or Bilinear.
	/// Here it is public and only Bilinear wraps it, so point scaling is asked for by passing
	/// false.
	/// </summary>
	public static void ThreadedScale(Texture2D tex, int newWidth, int newHeight, bool useBilinear)
	{
		Color[] texColors = tex.GetPixels();
		int w = tex.width;
		int h = tex.height;
		var newColors = new Color[newWidth * newHeight];
		// Source pixels a target pixel: bilinear spans the corners, point the cells.
		float ratioX = useBilinear ? (float)(w - 1) / newWidth : (float)w / newWidth;
		float ratioY = useBilinear ? (float)(h - 1) / newHeight : (float)h / newHeight;

		int cores = Math.Min(Environment.ProcessorCount, newHeight);
		int slice = cores > 0 ? (newHeight + cores - 1) / cores : 0;
		var threads = new Thread[Math.Max(cores - 1, 0)];
		for (int i = 0; i < threads.Length; i++)
		{
			int start = slice * (i + 1);
			int end = Math.Min(start + slice, newHeight);
			threads[i] = new Thread(() => ScaleRows(texColors, w, h, newColors, newWidth, ratioX, ratioY, start, end, useBilinear));
			threads[i].Start();
		}
		ScaleRows(texColors, w, h, newColors, newWidth, ratioX, ratioY, 0, Math.Min(slice, newHeight), useBilinear);
		foreach (Thread t in threads)
			t.Join();

		tex.Reinitialize(newWidth, newHeight);
		tex.SetPixels(newColors);
		tex.Apply();
	}

	static void ScaleRows(Color[] src, int w, int h, Color[] dst, int newWidth, float ratioX, float ratioY, int start, int end, bool useBilinear)
	{
		for (int y = start; y < end; y++)
		{
			int row = y * newWidth;
			if (useBilinear)
			{
				float fy = y * ratioY;
				int y1 = Math.Min((int)fy, h - 1);
				int y2 = Math.Min(y1 + 1, h - 1);
				float ly = fy - (int)fy;
				for (int x = 0; x < newWidth; x++)
				{
					float fx = x * ratioX;
					int x1 = Math.Min((int)fx, w - 1);
					int x2 = Math.Min(x1 + 1, w - 1);
					float lx = fx - (int)fx;
					Color top = Color.LerpUnclamped(src[y1 * w + x1], src[y1 * w + x2], lx);
					Color bottom = Color.LerpUnclamped(src[y2 * w + x1], src[y2 * w + x2], lx);
					dst[row + x] = Color.LerpUnclamped(top, bottom, ly);
				}
			}
			else
			{
				int sy = Math.Min((int)(y * ratioY), h - 1) * w;
				for (int x = 0; x < newWidth; x++)
					dst[row + x] = src[sy + Math.Min((int)(x * ratioX), w - 1)];
			}
		}
	}
}
