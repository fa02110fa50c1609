using UnityEngine;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using LitJson;

/// <summary>
/// The signed-in account of the online service (sign in and out, the user's id and name), and
/// what the account does: wanted lists (the catalogue's XML form) and uploads to "My Models".
/// Signed out until the user signs in; the settings (PriviNexConfig) keep the last user id.
/// </summary>
public class PriviNexManager
{
	public delegate void VoidDelegate();
	public VoidDelegate onLogInStateChanged;

	static PriviNexManager instance;

	public static PriviNexManager Instance
	{
		get
		{
			if (instance == null)
				instance = new PriviNexManager();
			return instance;
		}
	}

	const string ConfigKey = "PriviNexConfig";

	PriviNexConfig config;
	bool isLoggedIn;
	string userName = string.Empty;

	PriviNexManager()
	{
		config = new PriviNexConfig(PlayerPrefs.GetString(ConfigKey, string.Empty));
	}

	public bool IsLoggedIn
	{
		get { return isLoggedIn; }
	}

	public string UserId
	{
		get { return isLoggedIn ? config.UserId : string.Empty; }
	}

	public string UserName
	{
		get { return isLoggedIn ? userName : string.Empty; }
	}

	/// <summary>
	/// The proxy the service is reached through; null for the system's.
	/// </summary>
	public IWebProxy WebProxyInstance
	{
		get { return null; }
	}

	/// <summary>
	/// Signs in with the service; false when it refuses or cannot be reached.
	/// </summary>
	public bool logIn(string userId, string password)
	{
		JsonData body = new JsonData();
		body["userId"] = userId;
		body["password"] = password;
		string answer = PriviNexAPIClient.Instance.request("POST", "/account/login", body.ToJson());
		if (answer == null)
			return false;

		config.UserId = userId;
		userName = JsonMapper.ToObject(answer)["userName"].ToString();
		isLoggedIn = true;
		PlayerPrefs.SetString(ConfigKey, config.ToString());

		if (onLogInStateChanged != null)
			onLogInStateChanged();
		return true;
	}

	public void logOut()
	{
		if (!isLoggedIn)
			return;

		PriviNexAPIClient.Instance.request("POST", "/account/logout", "{}");
		isLoggedIn = false;
		userName = string.Empty;

		if (onLogInStateChanged != null)
			onLogInStateChanged();
	}

	public void terminate()
	{
		PlayerPrefs.SetString(ConfigKey, config.ToString());
	}

	/// <summary>
	/// Sends the parts and quantities as a new wanted list of the signed-in user.
	/// </summary>
	public bool AddToWantedList(string name, Dictionary<LDrawPart, int> partQty)
	{
		if (!isLoggedIn)
			return false;

		JsonData body = new JsonData();
		body["name"] = name;
		body["xml"] = GetWantedListString(partQty);
		return PriviNexAPIClient.Instance.request("POST", "/wantedlists", body.ToJson()) != null;
	}

	/// <summary>
	/// Uploads the loaded model to the signed-in user's models under the given name; progressJson
	/// is the service's answer.
	/// </summary>
	public bool uploadToMyModels(out string progressJson, string name, byte[] thumbnail)
	{
		progressJson = null;
		if (!isLoggedIn || BelleMex.Instance.LoadedFile == null)
			return false;

		JsonData body = new JsonData();
		body["name"] = name;
		body["model"] = BelleMex.Instance.LoadedFile.write(false);
		body["thumbnail"] = thumbnail == null ? string.Empty : System.Convert.ToBase64String(thumbnail);
		progressJson = PriviNexAPIClient.Instance.request("POST", "/mymodels", body.ToJson());
		return progressJson != null;
	}

	/// <summary>
	/// The catalogue's wanted list XML: an INVENTORY of ITEMs (ITEMTYPE, ITEMID, COLOR, MINQTY).
	/// </summary>
	public static string GetWantedListString(Dictionary<LDrawPart, int> partQty)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("<INVENTORY>\n");
		foreach (KeyValuePair<LDrawPart, int> pair in partQty)
		{
			string itemNo = PartIdInfoManager.Instance.GetBLItemNoFromLDraw(pair.Key.PartName);
			if (string.IsNullOrEmpty(itemNo))
				itemNo = System.IO.Path.GetFileNameWithoutExtension(pair.Key.PartName);

			sb.Append("<ITEM>\n");
			sb.Append("<ITEMTYPE>P</ITEMTYPE>\n");
			sb.Append("<ITEMID>").Append(System.Security.SecurityElement.Escape(itemNo)).Append("</ITEMID>\n");
			sb.Append("<COLOR>").Append(ColorLibrary.Instance.GetBLColorIdFromLDrawId(pair.Key.ColorCode)).Append("</COLOR>\n");
			sb.Append("<MINQTY>").Append(pair.Value).Append("</MINQTY>\n");
			sb.Append("</ITEM>\n");
		}
		sb.Append("</INVENTORY>\n");
		return sb.ToString();
	}

	/// <summary>
	/// Parts and quantities of a wanted list XML; null when the text is not one.
	/// </summary>
	public static Dictionary<LDrawPart, int> ParseWantedListXMLString(string xml)
	{
		XmlDocument document = new XmlDocument();
		try
		{
			document.LoadXml(xml);
		}
		catch (XmlException)
		{
			return null;
		}
		if (document.DocumentElement == null || document.DocumentElement.Name != "INVENTORY")
			return null;

		Dictionary<LDrawPart, int> result = new Dictionary<LDrawPart, int>();
		foreach (XmlNode item in document.DocumentElement.SelectNodes("ITEM"))
		{
			XmlNode itemId = item.SelectSingleNode("ITEMID");
			if (itemId == null)
				continue;

			string ldrawName = PartIdInfoManager.Instance.GetLDrawItemNoFromBL(itemId.InnerText.Trim());
			if (string.IsNullOrEmpty(ldrawName))
				ldrawName = itemId.InnerText.Trim() + ".dat";

			LDrawPart part = new LDrawPart(ldrawName);
			XmlNode color = item.SelectSingleNode("COLOR");
			if (color != null)
				part.ColorCode = ColorLibrary.Instance.GetLDrawColorCodeFromBLId(int.Parse(color.InnerText.Trim()));

			XmlNode qty = item.SelectSingleNode("MINQTY");
			result.Add(part, qty == null ? 1 : int.Parse(qty.InnerText.Trim()));
		}
		return result;
	}
}
