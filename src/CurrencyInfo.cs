/// <summary>
/// A currency prices can be shown in: its id in the catalogue, code, name, and rate from US dollars.
/// </summary>
public class CurrencyInfo
{
	public int id;
	public string code;
	public string name;
	public double exRate = 1.0;
}
