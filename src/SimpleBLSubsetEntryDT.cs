/// <summary>
/// One entry of a set's inventory: the item in a colour, its quantities, and the parts of the item
/// where it is made of parts (a minifigure).
/// </summary>
public class SimpleBLSubsetEntryDT
{
	public BLSimpleItemDT item;
	public int color_id;
	public int quantity;
	public int extra_quantity;
	public SimpleBLSubsetEntryDT[] subparts;
}
