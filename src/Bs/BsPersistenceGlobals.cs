using UnityEngine;
using Union.Common;
using System;
using Bs;
using System.Collections.Generic;

namespace Bs
{
	/// <summary>
	/// The persistence definitions of the ski dodgem game. Will share the game and lobby infos, the fader
	/// and its saved color, the prefs and the in-app purchase products, and applies purchased products
	/// to the current user.
	/// </summary>
	public class BsPersistenceGlobals : PersistenceGlobals
	{
		#region members - game information
		
		// Info of game
		public BsGameInfo GameInfo;
		
		// Info of lobby
		public BsLobbyInfo LobbyInfo;
		
		// The fading of the entire application
		public BsFader Fader;

		#endregion

		#region fading property
		
		/// <summary>
		/// Gets or sets the color of the fade.
		/// </summary>
		/// <value>The color of the fade.</value>
		public static Color FadeColor {
			get
			{
				// Each channel is stored under its own float key, for example
				// "Global.FadeColor.R". A missing key falls back to that channel of
				// FadeColorDefault.
				Color color;
				color.r = PlayerPrefs.GetFloat(GlobalFadeColor + ".R", FadeColorDefault.r);
				color.g = PlayerPrefs.GetFloat(GlobalFadeColor + ".G", FadeColorDefault.g);
				color.b = PlayerPrefs.GetFloat(GlobalFadeColor + ".B", FadeColorDefault.b);
				color.a = PlayerPrefs.GetFloat(GlobalFadeColor + ".A", FadeColorDefault.a);
				return color;
			}
			set
			{
				// This only writes PlayerPrefs; nothing here calls PlayerPrefs.Save or updates the
				// Fader.
				PlayerPrefs.SetFloat(GlobalFadeColor + ".R", value.r);
				PlayerPrefs.SetFloat(GlobalFadeColor + ".G", value.g);
				PlayerPrefs.SetFloat(GlobalFadeColor + ".B", value.b);
				PlayerPrefs.SetFloat(GlobalFadeColor + ".A", value.a);
			}
		}

		#endregion

		#region functions & internal
	
		// Static tags
		public static string GlobalFadeColor = "Global.FadeColor";
		
		// Static defaults
		public static Color FadeColorDefault = Color.black;

		#endregion
			
		#region prefs & app functions
		
		/// <summary>
		/// Game's prefs.
		/// </summary>
		public BsPersistencePrefs BsPrefs;
		
		/// <summary>
		/// Gets the prefs. Transcendental function for all inherited objects.
		/// </summary>
		/// <value>The prefs.</value>
		public override PersistencePrefs OnGettingPrefs()
		{
			if (BsPrefs == null)
			{
				BsPrefs = new BsPersistencePrefs();
			}
			return BsPrefs;
		}
		
		#endregion

		#region support levels
		
		/// <summary>
		/// The current user level prefs.
		/// </summary>
		/// <value>The current user level prefs.</value>
		public static new BsLevelSource CurrentLevelSource
		{
			get {
				// This is a hard cast, so it throws InvalidCastException if the base holds a
				// different source type.
				return (BsLevelSource)PersistenceGlobals.CurrentLevelSource;
			}
		}

		// Debugger flag
		public bool xDebugInfosIsInQuestion;
		
		// Debugger input
		public bool xAutoplayerOn = false;
		
		// Debugger time scale
		public float xAutoplayerTimeScale = 1f;
		#endregion

		#region purchase functions

		/// <summary>
		/// The current user iap prefs. Transcendental function for all inherited objects.
		/// </summary>
		/// <value>The current user iap prefs.</value>
		public static new BsPersistencePrefs CurrentPrefs
		{
			get {
				return (BsPersistencePrefs)PersistenceGlobals.CurrentPrefs;
			}
		}

		/// <summary>
		/// The current user user prefs. Transcendental function for all inherited objects.
		/// </summary>
		/// <value>The current user user prefs.</value>
		public static new BsPersistenceUserPrefs CurrentUserPrefs
		{
			get {
				return (BsPersistenceUserPrefs)PersistenceGlobals.CurrentUserPrefs;
			}
		}

		/// <summary>
		/// The current user level prefs.
		/// </summary>
		/// <value>The current user level prefs.</value>
		public static new BsPersistenceUserLevelPrefs CurrentUserLevelPrefs
		{
			get {
				return (BsPersistenceUserLevelPrefs)PersistenceGlobals.CurrentUserLevelPrefs;
			}
		}

		/// <summary>
		/// Loads the game and lobby infos.
		/// </summary>
		private void LoadInfos()
		{
			if (GameInfo != null)
			{
				GameInfo.LoadComponent();
			}

			if (LobbyInfo != null)
			{
				LobbyInfo.LoadComponent();
			}
		}

		/// <summary>
		/// Loads the fader.
		/// </summary>
		private void LoadFader()
		{
			if (Fader == null)
			{
				return;
			}
			
			Fader.LoadComponent();
			// Both the current and the default fader colour come from the stored preference.
			Fader.Color = Fader.DefaultColor = FadeColor;
		}

		#endregion

		#region overrides
		
		/// <summary>
		/// The in-app purchase products.
		/// </summary>
		public BsPersistencePurchaserProduct[] BsPurchaserProducts;
		
		public BsPersistencePurchaserProduct[] GetPurchasingProducts()
		{
			// The index is built only while both caches are empty, so products added later are not
			// indexed. If several Replay products exist, the last one wins.
			var products = (BsPersistencePurchaserProduct[])OnGettingPurchaserProducts();
			if (products != null && purchaserProductListsByPackageID.Count == 0 && purchaserProductForReplay == null)
			{
				foreach (var product in products)
				{
					if (product.Type == BsPersistencePurchaserProduct.ItemTypes.Replay)
					{
						purchaserProductForReplay = product;
					}
					// A product is listed under each of its package IDs, and one package can map
					// to several products.
					foreach (var id in product.PackageIDs)
					{
						List<BsPersistencePurchaserProduct> list;
						if (!purchaserProductListsByPackageID.TryGetValue(id, out list))
						{
							purchaserProductListsByPackageID[id] = list = new List<BsPersistencePurchaserProduct>();
						}
						list.Add(product);
					}
				}
			}
			return products;
		}
		
		// A little cache
		private BsPersistencePurchaserProduct purchaserProductForReplay;
		public BsPersistencePurchaserProduct GetPurchaserProductForReplay()
		{
			GetPurchasingProducts();
			return purchaserProductForReplay;
		}

		// Cache of packages and IAP's.
		private Dictionary<string, List<BsPersistencePurchaserProduct>> purchaserProductListsByPackageID = new Dictionary<string, List<BsPersistencePurchaserProduct>>();

		// Gets the specific product
		public List<BsPersistencePurchaserProduct> GetPurchaserProductForPackage(BsPackageInfo packageInfo)
		{
			if (packageInfo == null)
			{
				return null;
			}

			GetPurchasingProducts();
			List<BsPersistencePurchaserProduct> result = null;
			// Returns null for both a null package info and an unknown package ID.
			if (!purchaserProductListsByPackageID.TryGetValue(packageInfo.PackageID, out result))
			{
				return null;
			}
			return result;
		}

		/// <summary>
		/// The in-app purchase products of the game.
		/// </summary>
		/// <returns>The products.</returns>
		protected override PersistencePurchaserProduct[] OnGettingPurchaserProducts()
		{
			return BsPurchaserProducts;
		}
		
		
		/// <summary>
		/// Applies the given purchased product to the current user.
		/// </summary>
		/// <param name="product">Product.</param>
		protected override bool OnPurchaserProductIsPurchased(PersistencePurchaserProduct product)
		{
			// Check all commercial type cases
			if (product is BsPersistencePurchaserProduct)
			{
				var product2 = (BsPersistencePurchaserProduct)product;
				switch(product2.Type)
				{
				case BsPersistencePurchaserProduct.ItemTypes.OneCollection:
				case BsPersistencePurchaserProduct.ItemTypes.BigCollection:
				case BsPersistencePurchaserProduct.ItemTypes.MegaCollection:
				case BsPersistencePurchaserProduct.ItemTypes.BigCollectionSale:
				case BsPersistencePurchaserProduct.ItemTypes.MegaCollectionSale:
				case BsPersistencePurchaserProduct.ItemTypes.MyPhotos:
					foreach (var id in product2.PackageIDs)
					{
						// Packages unknown to the user prefs are skipped.
						var userInfo = CurrentUserPrefs.SeekPackageInfo(id);
						if(userInfo == null)
						{
							continue;
						}
						// Locked new is actually not set as this point; used just for graphical effects.
						if(userInfo.State == BsPackageInfo.States.Locked ||
							userInfo.State == BsPackageInfo.States.LockedNew)
						{
							userInfo.State = BsPackageInfo.States.Playable;
						}
					}

					// Mega collections also unlock the replay.
					if(product2.Type == BsPersistencePurchaserProduct.ItemTypes.MegaCollection ||
					   product2.Type == BsPersistencePurchaserProduct.ItemTypes.MegaCollectionSale)
					{
						CurrentUserPrefs.IsReplay = true;
					}
					// Saves at once so the unlock is stored.
					CurrentPrefs.SaveForced();
					return true;
					
				case BsPersistencePurchaserProduct.ItemTypes.Replay:
					CurrentUserPrefs.IsReplay = true;
					CurrentPrefs.SaveForced();
					return true;
				}
			}

			// Products of other classes or other types fall through to the base handling.
			return base.OnPurchaserProductIsPurchased(product);
		}
		
		// Main component load
		protected override void OnComponentIsLoading ()
		{
			// Base loading runs first. The infos are loaded before the fader, which also reads
			// FadeColor.
			base.OnComponentIsLoading ();

			// Top objects Loading
			LoadInfos();
			
			// End objects loading
			LoadFader();
		}	


		#endregion
	}
}
