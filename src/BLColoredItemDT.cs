/// <summary>
/// A catalogue item in one colour, as the price guide request names it.
/// </summary>
public class BLColoredItemDT
{
	public BLSimpleItemDT item;
	public int color_id;
}
