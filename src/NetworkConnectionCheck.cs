/// <summary>
/// Whether the online service answers.
/// </summary>
public static class NetworkConnectionCheck
{
	public static bool IsConnectingToInternet()
	{
		return PriviNexAPIClient.Instance.request("GET", "/ping") != null;
	}
}
