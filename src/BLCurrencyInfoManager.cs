using System.Collections.Generic;
using LitJson;

/// <summary>
/// The currencies prices can be shown in, with their rates from US dollars, as the online service
/// lists them. US dollars (id 1) stand alone when the service cannot be reached.
/// </summary>
public class BLCurrencyInfoManager
{
	static BLCurrencyInfoManager instance;

	public static BLCurrencyInfoManager Instacne
	{
		get
		{
			if (instance == null)
				instance = new BLCurrencyInfoManager();
			return instance;
		}
	}

	readonly Dictionary<int, CurrencyInfo> currencyDic = new Dictionary<int, CurrencyInfo>();

	BLCurrencyInfoManager()
	{
		string answer = PriviNexAPIClient.Instance.request("GET", "/currencies");
		if (answer != null)
		{
			foreach (CurrencyInfo info in JsonMapper.ToObject<CurrencyInfo[]>(answer))
				currencyDic[info.id] = info;
		}

		if (!currencyDic.ContainsKey(1))
		{
			CurrencyInfo usDollar = new CurrencyInfo();
			usDollar.id = 1;
			usDollar.code = "USD";
			usDollar.name = "US Dollar";
			currencyDic.Add(1, usDollar);
		}
	}

	public ICollection<CurrencyInfo> getCurrencyInfos()
	{
		return currencyDic.Values;
	}

	public CurrencyInfo getCurrencyInfoById(int id)
	{
		CurrencyInfo info;
		currencyDic.TryGetValue(id, out info);
		return info;
	}

	public CurrencyInfo getCurrencyInfoByName(string name)
	{
		foreach (CurrencyInfo info in currencyDic.Values)
		{
			if (info.name == name)
				return info;
		}
		return null;
	}
}
