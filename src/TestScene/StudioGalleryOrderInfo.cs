/*
 * Plain data fields for one order: the order id, an item id, a quantity and a colour code.
 */
namespace TestScene
{
	class StudioGalleryOrderInfo
	{
		public string orderId;
		public int qty;
		public string itemId;
		public int itemColorCode;
	}
}
