using UnityEngine;
using Union.Services;
using Union.Visuals;

namespace Bs.Host
{
	////-- scenes: the mobile parts
	////
	//// purpose: what the main scene holds for the jobs that the game runs on a phone or tablet only: the settings' mobile
	//// buttons, the game's tap-free (tilt) buttons, the lobby's package shop and its messages, and the purchaser with the
	//// store product of a package (the project's Purchaser, which answers that it is not supported)
	internal partial class Scenes
	{
		#region names

		// the store product and the package it unlocks: My photos (the game's rules open every Category package at start,
		// BsLobbyInfo.ReconstructPackagesAndLevels, and offer no shop for a Free one)
		private const string ProductName = "myphotos";
		private const string SoldPackageID = "myphotos";

		#endregion

		#region settings

		////-- the mobile buttons of the settings, which BsSettingsProperties gives on a phone or tablet instead of the
		//// desktop ones: checkboxes on the left, text buttons (with their labels) on the right
		private void BuildMobileSettings(BsSettingsProperties properties)
		{
			var ui = properties.transform;
			properties.Mobile_SoundButton = Button<BsCheckboxButton>("SoundButton", ui, new Vector3(-3f, 2f, -2f), BsButton.Types.UIButton);
			properties.Mobile_MusicButton = Button<BsCheckboxButton>("MusicButton", ui, new Vector3(-3f, 1f, -2f), BsButton.Types.UIButton);
			properties.Mobile_EcoButton = Button<BsCheckboxButton>("EcoButton", ui, new Vector3(-3f, 0f, -2f), BsButton.Types.UIButton);
			properties.Mobile_TapFreeButton = Button<BsCheckboxButton>("TapFreeButton", ui, new Vector3(-3f, -1f, -2f), BsButton.Types.UIButton);
			properties.Mobile_LanguageButton = Button<BsTextButton>("LanguageButton", ui, new Vector3(3f, 2f, -2f), BsButton.Types.UIButton);
			properties.Mobile_PrivacyButton = Button<BsTextButton>("PrivacyButton", ui, new Vector3(3f, 1f, -2f), BsButton.Types.UIButton);
			properties.Mobile_RateUsButton = Button<BsTextButton>("RateUsButton", ui, new Vector3(3f, 0f, -2f), BsButton.Types.UIButton);
			properties.Mobile_RestorePurchasesButton = Button<BsTextButton>("RestorePurchasesButton", ui, new Vector3(3f, -1f, -2f), BsButton.Types.UIButton);
			properties.Mobile_PrivacyButton.TextSprite.Text = "Privacy policy";
			properties.Mobile_RateUsButton.TextSprite.Text = "Rate us";
			properties.Mobile_RestorePurchasesButton.TextSprite.Text = "Restore purchases";
		}

		#endregion

		#region game

		////-- the tap-free (tilt) buttons of the game: its on/off checkbox beside the StopButton, and the tutorial that
		//// offers it the first time (a phone picture, its text, OK and Not now, then the line under the picture)
		private void BuildTapFree(BsGameProperties properties)
		{
			var ui = properties.transform;
			properties.TapFreeButton = Button<BsCheckboxButton>("TapFreeButton", ui, new Vector3(-5.8f, -3.9f, -2f), BsButton.Types.GameButton);
			properties.TapFreeSelectPhone = Button<BsImageButton>("TapFreeSelectPhone", ui, new Vector3(0f, 0.8f, -2f), BsButton.Types.GameButton);
			properties.TapFreeSelectText = Button<BsTextButton>("TapFreeSelectText", ui, new Vector3(0f, 2.6f, -2f), BsButton.Types.GameText);
			properties.TapFreeSelectYesText = Button<BsTextButton>("TapFreeSelectYesText", ui, new Vector3(2f, -1.2f, -2f), BsButton.Types.GameButton);
			properties.TapFreeSelectNoText = Button<BsTextButton>("TapFreeSelectNoText", ui, new Vector3(-2f, -1.2f, -2f), BsButton.Types.GameButton);
			properties.TapFreeBottomText = Button<BsTextButton>("TapFreeBottomText", ui, new Vector3(0f, -3.3f, -2f), BsButton.Types.GameButton);
		}

		#endregion

		#region lobby shop

		////-- the package shop of the zoomed lobby (one layout of one line: its title, description and buy button, under the
		//// line's picture, under the shop's picture with its header) and the shop's message texts
		private void BuildPackageShops(BsLobbyProperties properties)
		{
			var ui = properties.transform;
			var shop = new BsLobbyPackageShop();
			shop.Sprite = Add<AnySprite>(Node("PackageShop", ui, new Vector3(0f, 0f, -2f)));
			shop.Header = Button<BsTextButton>("Header", shop.Sprite.transform, new Vector3(0f, 3.2f, 0f), BsButton.Types.UIText);
			var line = new BsLobbyPackageShopLine();
			line.Sprite = Add<AnySprite>(Node("Line", shop.Sprite.transform, new Vector3(0f, -2.6f, 0f)));
			line.Title = Button<BsTextButton>("Title", line.Sprite.transform, new Vector3(-3.5f, 0.35f, 0f), BsButton.Types.UIText);
			line.Desc = Button<BsTextButton>("Desc", line.Sprite.transform, new Vector3(-3.5f, -0.35f, 0f), BsButton.Types.UIText);
			line.Button = Button<BsTextButton>("Button", line.Sprite.transform, new Vector3(3.5f, 0f, 0f), BsButton.Types.UIButton);
			shop.Lines = new BsLobbyPackageShopLine[] { line };
			properties.PackageShops = new BsLobbyPackageShop[] { shop };
			properties.ShopMessageTitle = Button<BsTextButton>("ShopMessageTitle", ui, new Vector3(0f, -3.1f, -2f), BsButton.Types.UIText);
			properties.ShopMessageDesc = Button<BsTextButton>("ShopMessageDesc", ui, new Vector3(0f, -3.8f, -2f), BsButton.Types.UIText);
		}

		#endregion

		#region purchaser

		////-- the Purchaser of the persistence globals with the store product of the sold package under it, and the game's
		//// product (BsPurchaserProducts) that names it: my photos, the sold package
		private void BuildPurchaser(BsPersistenceGlobals persistence)
		{
			var purchaser = Add<Purchaser>(Node("Purchaser", persistence.transform, Vector3.zero));
			var product = Add<PurchaserProduct>(Node(ProductName, purchaser.transform, Vector3.zero));
			product.Name = ProductName;
			product.Type = ProductType.NonConsumable;
			persistence.Purchaser = purchaser;

			var packageProduct = new BsPersistencePurchaserProduct();
			packageProduct.PurchaserName = ProductName;
			packageProduct.Type = BsPersistencePurchaserProduct.ItemTypes.MyPhotos;
			packageProduct.PackageIDs = new string[] { SoldPackageID };
			persistence.BsPurchaserProducts = new BsPersistencePurchaserProduct[] { packageProduct };
		}

		#endregion
	}
}
