using System;
using Union.Common;

namespace Bs
{
	/// <summary>
	/// Persistence purchaser product. Represents all IAP/one time purchases products that the app provides.
	/// I prefer 3-4 different product types that 20 items in case updates are more frequent than 
	/// apple store version releases.
	/// </summary>
	[Serializable]
	public class BsPersistencePurchaserProduct : PersistencePurchaserProduct
	{
		//  Some of products.
		public enum ItemTypes
		{
			/// <summary>
			/// Unity serializes Type as its integer value, so reordering or inserting members
			/// changes which product saved data points to.
			/// </summary>
			OneCollection,
			BigCollection,
			MegaCollection,
			Replay,
			BigCollectionSale,
			MegaCollectionSale,
			MyPhotos
		}
		
		// The type of product
		public ItemTypes Type;
		
		// The package id to be additionally bought
		public string[] PackageIDs = new string[0];
	}
}
