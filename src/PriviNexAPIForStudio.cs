using System.Collections.Generic;
using LitJson;

/// <summary>
/// The online service's requests made for the studio: a set's inventory, and the colours each part
/// is known in (with its weight and size).
/// </summary>
public class PriviNexAPIForStudio
{
	public string MachineID;

	static PriviNexAPIForStudio instance;

	public static PriviNexAPIForStudio Instance
	{
		get
		{
			if (instance == null)
				instance = new PriviNexAPIForStudio();
			return instance;
		}
	}

	/// <summary>
	/// The inventory of an item (a set): null when the service cannot be reached, empty when it does not know the item.
	/// </summary>
	public SimpleBLSubsetsResDT[] requestSubsets(BLItemType type, string itemNo)
	{
		string answer = PriviNexAPIClient.Instance.request("GET", "/studio/subsets/" + type.ToString().ToLower() + "/" + System.Uri.EscapeDataString(itemNo ?? ""));
		if (answer == null)
			return null;
		return JsonMapper.ToObject<SimpleBLSubsetsResDT[]>(answer);
	}

	/// <summary>
	/// For each item: its known colours (catalogue colour ids), weight and size, as BLBrickMetaInfo by item number.
	/// </summary>
	public Dictionary<string, BLBrickMetaInfo> requestGetKnownColors(SimpleBLItemDT[] items)
	{
		string answer = PriviNexAPIClient.Instance.request("POST", "/studio/known_colors", JsonMapper.ToJson(items));
		if (answer == null)
			return null;

		Dictionary<string, BLBrickMetaInfo> result = new Dictionary<string, BLBrickMetaInfo>();
		JsonData data = JsonMapper.ToObject(answer);
		foreach (string itemNo in data.Keys)
		{
			JsonData item = data[itemNo];
			BLBrickMetaInfo info = new BLBrickMetaInfo();
			info.Weight = item["weight"].ToString();
			info.DimX = item["dimX"].ToString();
			info.DimY = item["dimY"].ToString();
			info.DimZ = item["dimZ"].ToString();
			info.LastUpdatedTime = System.DateTime.Now;
			info.AvailableColors = new List<BLBrickColorInfo>();
			JsonData colors = item["colors"];
			for (int i = 0; i < colors.Count; i++)
			{
				BLBrickColorInfo color = new BLBrickColorInfo();
				color.colorId = (int)colors[i];
				info.AvailableColors.Add(color);
			}
			result[itemNo] = info;
		}
		return result;
	}
}
