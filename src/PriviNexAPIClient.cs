using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using LitJson;

/// <summary>
/// Client of the online catalogue service: JSON over HTTP. The service's address is a setting
/// (STUDIO_SERVICE_URL); plain requests go through here, price guides among them.
/// </summary>
public class PriviNexAPIClient
{
	public static string ServiceURL = (Environment.GetEnvironmentVariable("STUDIO_SERVICE_URL") ?? "http://127.0.0.1:6030").TrimEnd('/');

	static PriviNexAPIClient instance;

	public static PriviNexAPIClient Instance
	{
		get
		{
			if (instance == null)
				instance = new PriviNexAPIClient();
			return instance;
		}
	}

	/// <summary>
	/// The answer's text, or null when the service cannot be reached or refuses.
	/// </summary>
	public string request(string method, string path, string body = null)
	{
		try
		{
			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(ServiceURL + path);
			webRequest.Method = method;
			webRequest.Timeout = 15000;
			if (PriviNexManager.Instance.WebProxyInstance != null)
				webRequest.Proxy = PriviNexManager.Instance.WebProxyInstance;
			if (PriviNexManager.Instance.IsLoggedIn)
				webRequest.Headers.Add("X-User-Id", PriviNexManager.Instance.UserId);

			if (body != null)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				webRequest.ContentType = "application/json";
				webRequest.ContentLength = bytes.Length;
				using (Stream stream = webRequest.GetRequestStream())
					stream.Write(bytes, 0, bytes.Length);
			}

			using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}
		catch (WebException e)
		{
			UnityEngine.Debug.LogWarning(path + ": " + e.Message);
			return null;
		}
	}

	/// <summary>
	/// Price guides of the items in their colours, in the order asked; null for one the service does not know.
	/// </summary>
	public BLBrickPriceInfo[] requestGetPriceGuides(BLColoredItemDT[] items)
	{
		string answer = request("POST", "/items/price_guides", JsonMapper.ToJson(items));
		if (answer == null)
			return null;

		JsonData data = JsonMapper.ToObject(answer);
		BLBrickPriceInfo[] result = new BLBrickPriceInfo[data.Count];
		for (int i = 0; i < data.Count; i++)
		{
			JsonData guide = data[i];
			if (guide == null)
				continue;
			result[i] = new BLBrickPriceInfo();
			result[i].newSold = toDouble(guide["new_sold"]);
			result[i].newStock = toDouble(guide["new_stock"]);
			result[i].usedSold = toDouble(guide["used_sold"]);
			result[i].usedStock = toDouble(guide["used_stock"]);
			result[i].currency = guide["currency"].ToString();
			result[i].lastUpdatedTime = DateTime.Now;
		}
		return result;
	}

	public static double toDouble(JsonData value)
	{
		if (value.IsDouble)
			return (double)value;
		if (value.IsInt)
			return (int)value;
		if (value.IsLong)
			return (long)value;
		return double.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
	}
}
