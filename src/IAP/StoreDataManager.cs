/*
 * Gives static save and load calls over one lazily created DocsDataManager that stores ShopData at
 * "Store/StoreData". The save creates the Store directory before writing.
 */
using DataManagement;


namespace IAP
{
	public class StoreDataManager : DocsDataManager
	{
		private static StoreDataManager instance;

		private readonly string relativeFilePath = "Store/";
		private readonly string fileName = "StoreData";

		public StoreDataManager()
		{
		}

		private static StoreDataManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new StoreDataManager();
				}

				return instance;
			}
		}

		private string FilePath
		{
			get
			{
				return relativeFilePath + fileName;
			}
		}

		public static void SaveStoreData(ShopData data)
		{
			Instance.saveStoreData(data);
		}

		private void saveStoreData(ShopData data)
		{
			IOUtils.CreateDirectoryInDataPath(relativeFilePath);

			SaveData(FilePath, data);
		}

		public static ShopData LoadStoreData()
		{
			return Instance.loadStoreData();
		}

		private ShopData loadStoreData()
		{
			ShopData shopData = LoadData<ShopData>(FilePath);
			// A null load result is replaced by a new ShopData with zero currency and empty
			// dictionaries, so callers always get an object.
			if (shopData == null)
			{
				shopData = new ShopData();
			}
			return shopData;
		}
	}
}
