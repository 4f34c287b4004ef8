/*
 * Holds a player's shop state: currency balance, per-item counts keyed by GameItemID, and per-item
 * purchase counts keyed by string ID. StoreDataManager saves and loads the whole object. Reads of
 * missing entries return zero or the shared empty history, and entries are only created on a
 * write.
 */
using System.Collections.Generic;

namespace IAP
{
	public class ShopData 
	{
		// Shop Data contain:
		// Currency balance
		// Item balance and count of purchases by this player

		public class ItemPurchaseHistory
		{
			/// <summary>
			/// This one instance is returned for every unknown ID, so a PurchaseCount change made
			/// through it shows up for all of them.
			/// </summary>
			public static readonly ItemPurchaseHistory emptyHistory = new ItemPurchaseHistory();

			public int PurchaseCount{ get; set; }
		}

		public ShopData()
		{
			CurrencyCount = 0;
			ItemCount = new Dictionary<GameItemID, int>();
			ItemsPurchaseHistory = new Dictionary<string, ItemPurchaseHistory>();
		}

		//Currency count
		public int CurrencyCount { get; set;}

		//Count of every item
		public Dictionary<GameItemID, int> ItemCount { get; set; }

		public Dictionary<string, ItemPurchaseHistory> ItemsPurchaseHistory { get; set; }

		public void AddItems(GameItemID itemID, int toAdd)
		{
			// A missing item starts from zero, so adding 3 to an item with no entry stores 3, and
			// adding 3 to 2 stores 5.
			ItemCount[itemID] = GetItemCount(itemID) + toAdd;
		}

		public bool ConsumeItems(GameItemID itemID, int toConsume)
		{
			int count = GetItemCount(itemID);
			// Consuming requires enough items. When there are too few it returns false and leaves
			// the count unchanged.
			if(count >= toConsume)
			{
				ItemCount[itemID] = count - toConsume;
				return true;
			}
			else 
			{
				return false;
			}
		}

		public int GetItemCount(GameItemID itemID)
		{
			int count;
			// TryGetValue leaves count at 0 when the ID has no entry.
			ItemCount.TryGetValue(itemID, out count);
			return count;
		}

		public void IncreaseItemPurchaseCountHistory(string itemID)
		{
			ItemPurchaseHistory itemPurchaseHistory; 
			// The history is created on the first purchase of an ID and then incremented in place.
			if(!ItemsPurchaseHistory.TryGetValue(itemID, out itemPurchaseHistory))
			{
				itemPurchaseHistory = new ItemPurchaseHistory();
				ItemsPurchaseHistory[itemID] = itemPurchaseHistory;
			}
			itemPurchaseHistory.PurchaseCount++;
		}

		public ItemPurchaseHistory GetItemPurchaseHistory(string itemID)
		{
			ItemPurchaseHistory itemPurchaseHistory;
			if (ItemsPurchaseHistory.TryGetValue(itemID, out itemPurchaseHistory))
			{
				return itemPurchaseHistory;
			}
			else
			{
				return ItemPurchaseHistory.emptyHistory;
			}
		}
	}
}
