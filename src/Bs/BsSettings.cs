/*
 * Holds the settings screen's UI references, with separate button sets for the mobile and desktop
 * layouts. The properties pick the set for the current platform from Globals.IsMobile. They return
 * null where the platform or a feature check rules a control out.
 */
#region Usings

using UnityEngine;
using Union.Common;
using Union.Visuals;
using TMPro;

#endregion

namespace Bs
{
	public class BsSettingsProperties: LoadableComponent
	{
	#region Public Fields

		public BsFrameCanvas Canvas;
		
		public AnySprite ContainerSprite;
		public AnySprite BGSprite;
		
		public BsTextButton TopText;
		public BsImageButton BackButton;
		public BsTextButton MessageTitle;
		public BsTextButton MessageDesc;
		
		public BsCheckboxButton Mobile_SoundButton;
		public BsCheckboxButton Mobile_MusicButton;
		public BsCheckboxButton Mobile_EcoButton;
		public BsCheckboxButton Mobile_TapFreeButton;
		public BsTextButton Mobile_PrivacyButton;
		public BsTextButton Mobile_RateUsButton;
		public BsTextButton Mobile_LanguageButton;
		public BsTextButton Mobile_RestorePurchasesButton;
		
		public BsCheckboxButton Desktop_SoundButton;
		public BsCheckboxButton Desktop_MusicButton;
		public BsCheckboxButton Desktop_FullscreenButton;
		public BsCheckboxButton Desktop_EcoButton;
		public BsTextButton Desktop_LanguageButton;

		public string LanguageSelectorText = "[!Settings.Language.Selector]";
		public string LanguageDefaultText = "[!Settings.Language.EnglishUK]";
		public UnityEngine.Canvas CheatCanvas;
		public TMP_InputField CheatInputField;
		
	#endregion
	
	#region Properties

		public BsCheckboxButton SoundButton { get { return Globals.IsMobile?Mobile_SoundButton:Desktop_SoundButton; } }
		public BsCheckboxButton MusicButton { get { return Globals.IsMobile?Mobile_MusicButton:Desktop_MusicButton; } }
		/// <summary>
		/// Fullscreen exists only in the desktop layout, and privacy and rate-us exist only in the
		/// mobile layout, so the other platform always gets null.
		/// </summary>
		public BsCheckboxButton FullscreenButton { get { return Globals.IsMobile?null:Desktop_FullscreenButton; } }
		public BsCheckboxButton EcoButton { get { return Globals.IsMobile?Mobile_EcoButton:Desktop_EcoButton; } }
		/// <summary>
		/// Null unless BsGame.IsTapFreeSupported is true and the platform is mobile.
		/// </summary>
		public BsCheckboxButton TapFreeButton { get { return (BsGame.IsTapFreeSupported?(Globals.IsMobile?Mobile_TapFreeButton:null):null); } }
		public BsTextButton PrivacyButton { get { return (Globals.IsMobile?Mobile_PrivacyButton:null); } }
		/// <summary>
		/// Null on desktop, and on mobile when Globals.Purchaser.IsRestoreSupported is false.
		/// </summary>
		public BsTextButton RestorePurchasesButton { get { return (Globals.IsMobile ? (Globals.Purchaser.IsRestoreSupported ? Mobile_RestorePurchasesButton : null):null); } }
		public BsTextButton RateUsButton { get { return (Globals.IsMobile?Mobile_RateUsButton:null); } }
		public BsTextButton LanguageButton { get { return Globals.IsMobile?Mobile_LanguageButton:Desktop_LanguageButton; } }

	#endregion

	}
}
