/*
 * Carries the outcome of one inventory update: status, market item, attribute, update type and
 * delta. The constructor sets every property, and the private setters are not written anywhere
 * else here.
 */
using Carbon.Online.Inventory;

namespace Systems.Online.Inventory
{
	public class ProfileInventoryUpdate : IProfileInventoryUpdate
	{
		public InventoryRequestStatus 	Status { get; private set; }
		public Carbon.Online.Market.MarketCatalogItemID	ItemID { get; private set; }
		public string 	AttributeID { get; }
		public InventoryUpdateType 	UpdateType { get; }
		public int 	Delta { get; private set; }

		public ProfileInventoryUpdate(InventoryRequestStatus status, Carbon.Online.Market.MarketCatalogItemID itemID, string attributeID, InventoryUpdateType updateType, int delta)
		{
			Status = status;
			ItemID = itemID;
			AttributeID = attributeID;
			UpdateType = updateType;
			Delta = delta;
		}
	}
}
