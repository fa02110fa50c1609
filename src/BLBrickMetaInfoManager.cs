using System.Collections.Generic;
using System.Globalization;
using System.Threading;

/// <summary>
/// Catalogue facts of parts for the palette, model info and mosaic: the colours each part is known
/// in, its weight and size, and price guides per colour. Asked of the online service on a worker
/// thread as callers look them up; a lookup answers what has arrived so far (null before that),
/// and asks again for what the service could not be reached for.
/// Callers name parts by catalogue number or by LDraw file name.
/// </summary>
public class BLBrickMetaInfoManager
{
	static BLBrickMetaInfoManager instance;

	public static BLBrickMetaInfoManager Instacne
	{
		get
		{
			if (instance == null)
				instance = new BLBrickMetaInfoManager();
			return instance;
		}
	}

	readonly Dictionary<string, BLBrickMetaInfo> metaInfoDic = new Dictionary<string, BLBrickMetaInfo>();
	readonly HashSet<string> requestedItems = new HashSet<string>();
	readonly HashSet<string> answeredItems = new HashSet<string>();
	// Asked while the service could not be reached: asked again at the next lookup.
	readonly HashSet<string> unansweredItems = new HashSet<string>();
	readonly Queue<string> metaInfoQueue = new Queue<string>();
	readonly Queue<KeyValuePair<string, int>> priceQueue = new Queue<KeyValuePair<string, int>>();
	readonly HashSet<KeyValuePair<string, int>> pricePending = new HashSet<KeyValuePair<string, int>>();
	// The LDraw file names prices were asked under: their models tell their views when the price arrives.
	readonly Dictionary<KeyValuePair<string, int>, string> priceAskedAs = new Dictionary<KeyValuePair<string, int>, string>();
	// The LDraw file names entries were asked under: their models tell their views when the entry arrives.
	readonly Dictionary<string, string> metaAskedAs = new Dictionary<string, string>();
	Thread worker;
	bool isTerminated;

	static string toItemNo(string name)
	{
		if (name != null && name.ToLower().EndsWith(".dat"))
		{
			string itemNo = PartIdInfoManager.Instance.GetBLItemNoFromLDraw(name);
			return string.IsNullOrEmpty(itemNo) ? name.Substring(0, name.Length - 4) : itemNo;
		}
		return name;
	}

	public BLBrickMetaInfo getBrickMetaInfo(string name)
	{
		string itemNo = toItemNo(name);
		if (itemNo == null)
			return null;

		lock (this)
		{
			BLBrickMetaInfo info;
			if (metaInfoDic.TryGetValue(itemNo, out info) && !info.IsNeedToUpdate)
				return info;
			if (name.ToLower().EndsWith(".dat"))
				metaAskedAs[itemNo] = name;

			bool isStale = info != null && answeredItems.Contains(itemNo);
			if (requestedItems.Add(itemNo) || isStale || unansweredItems.Remove(itemNo))
			{
				answeredItems.Remove(itemNo);
				metaInfoQueue.Enqueue(itemNo);
				startWorker();
			}
			return info;
		}
	}

	public BLBrickColorInfo getBLBrickColorInfo(string name, int colorId)
	{
		BLBrickMetaInfo info = getBrickMetaInfo(name);
		if (info == null || info.AvailableColors == null)
			return null;
		return info.AvailableColors.Find(color => color.colorId == colorId);
	}

	public BLBrickPriceInfo getBLBrickPriceInfo(string name, int colorId)
	{
		BLBrickColorInfo colorInfo = getBLBrickColorInfo(name, colorId);
		if (colorInfo == null)
			return null;

		lock (this)
		{
			if (colorInfo.priceInfo == null || colorInfo.priceInfo.IsNeedUpdate)
			{
				KeyValuePair<string, int> key = new KeyValuePair<string, int>(toItemNo(name), colorId);
				if (name.ToLower().EndsWith(".dat"))
					priceAskedAs[key] = name;
				if (pricePending.Add(key))
				{
					priceQueue.Enqueue(key);
					startWorker();
				}
			}
			return colorInfo.priceInfo;
		}
	}

	/// <summary>
	/// Weight in grams; 0 while unknown.
	/// </summary>
	public float getBLBrickWeightInfo(string name)
	{
		BLBrickMetaInfo info = getBrickMetaInfo(name);
		float weight;
		if (info == null || !float.TryParse(info.Weight, NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
			return 0f;
		return weight;
	}

	/// <summary>
	/// Whether every part looked up so far has its answer from the service.
	/// </summary>
	public bool isAllBrickMetaInfoLoaded(out int loadedCount, out int totalCount)
	{
		lock (this)
		{
			loadedCount = answeredItems.Count;
			totalCount = requestedItems.Count;
			return loadedCount >= totalCount;
		}
	}

	void startWorker()
	{
		if (worker != null && worker.IsAlive)
			return;
		isTerminated = false;
		worker = new Thread(work);
		worker.IsBackground = true;
		worker.Start();
	}

	void work()
	{
		while (!isTerminated)
		{
			List<SimpleBLItemDT> items = new List<SimpleBLItemDT>();
			List<KeyValuePair<string, int>> prices = new List<KeyValuePair<string, int>>();
			lock (this)
			{
				while (metaInfoQueue.Count > 0 && items.Count < 100)
				{
					SimpleBLItemDT item = new SimpleBLItemDT();
					item.id = metaInfoQueue.Dequeue();
					item.type = BLItemType.PART.ToString().ToLower();
					items.Add(item);
				}
				while (priceQueue.Count > 0 && prices.Count < 100)
					prices.Add(priceQueue.Dequeue());
				if (items.Count == 0 && prices.Count == 0)
				{
					worker = null;
					return;
				}
			}

			if (items.Count > 0)
				loadMetaInfos(items);
			if (prices.Count > 0)
				loadPrices(prices);
		}
	}

	void loadMetaInfos(List<SimpleBLItemDT> items)
	{
		Dictionary<string, BLBrickMetaInfo> answer = PriviNexAPIForStudio.Instance.requestGetKnownColors(items.ToArray());
		lock (this)
		{
			foreach (SimpleBLItemDT item in items)
			{
				BLBrickMetaInfo info;
				if (answer == null)
				{
					unansweredItems.Add(item.id);
					continue;
				}
				if (answer.TryGetValue(item.id, out info))
					metaInfoDic[item.id] = info;
				answeredItems.Add(item.id);
				string name;
				if (info != null && metaAskedAs.TryGetValue(item.id, out name))
					EventDelegate.Execute(ModelLibrary.Instance.getModelForFileName(name).onPriceInfoModified);
			}
		}
	}

	void loadPrices(List<KeyValuePair<string, int>> prices)
	{
		BLColoredItemDT[] request = new BLColoredItemDT[prices.Count];
		for (int i = 0; i < prices.Count; i++)
		{
			request[i] = new BLColoredItemDT();
			request[i].item = new BLSimpleItemDT();
			request[i].item.no = prices[i].Key;
			request[i].item.type = BLItemType.PART.ToString();
			request[i].color_id = prices[i].Value;
		}

		BLBrickPriceInfo[] answer = PriviNexAPIClient.Instance.requestGetPriceGuides(request);
		lock (this)
		{
			for (int i = 0; i < prices.Count; i++)
			{
				pricePending.Remove(prices[i]);
				BLBrickMetaInfo info;
				if (answer == null || i >= answer.Length || answer[i] == null || !metaInfoDic.TryGetValue(prices[i].Key, out info))
					continue;
				BLBrickColorInfo colorInfo = info.AvailableColors.Find(color => color.colorId == prices[i].Value);
				if (colorInfo != null)
					colorInfo.priceInfo = answer[i];
				string name;
				if (colorInfo != null && priceAskedAs.TryGetValue(prices[i], out name))
					EventDelegate.Execute(ModelLibrary.Instance.getModelForFileName(name).onPriceInfoModified);
			}
		}
	}

	public void terminate()
	{
		isTerminated = true;
	}
}
