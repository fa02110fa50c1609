/*
 * Fetches the banner list once as JSON from the online service, on a background thread started the
 * first time Instance is read. Each banner's image is downloaded and saved in the banner folder,
 * named after the banner with the extension of its image URL.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LitJson;

/// <summary>
/// Loads the banners the online service announces, and their images into the banner folder, on
/// a worker thread started with the program.
/// </summary>
public class BannerInfoManager
{
	static BannerInfoManager instance;

	public static BannerInfoManager Instance
	{
		get
		{
			if (instance == null)
				instance = new BannerInfoManager();
			return instance;
		}
	}

	readonly List<BannerInfo> banners = new List<BannerInfo>();

	BannerInfoManager()
	{
		Thread worker = new Thread(load);
		worker.IsBackground = true;
		worker.Start();
	}

	void load()
	{
		string answer = PriviNexAPIClient.Instance.request("GET", "/banners");
		// A null answer ends loading with no banners added.
		if (answer == null)
			return;

		Directory.CreateDirectory(StudioPathInfoManager.BannerInfoDir);
		foreach (BannerInfo banner in JsonMapper.ToObject<BannerInfo[]>(answer))
		{
			if (!string.IsNullOrEmpty(banner.imageURL))
			{
				// A failed download leaves the banner without image bytes or a path, and the
				// banner is still added below.
				try
				{
					banner.CachedImageBytes = new System.Net.WebClient().DownloadData(banner.imageURL);
					banner.imagePath = Path.Combine(StudioPathInfoManager.BannerInfoDir, banner.name + Path.GetExtension(banner.imageURL));
					File.WriteAllBytes(banner.imagePath, banner.CachedImageBytes);
				}
				catch (System.Net.WebException)
				{
				}
			}
			// Locked because the worker thread fills this list.
			lock (banners)
			{
				banners.Add(banner);
			}
		}
	}
}
