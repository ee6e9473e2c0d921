using Union;
using Union.Common;
using UnityEngine;

namespace Union.Effects {
	/// <summary>
	/// This component is a functional module for an effect item.
	/// </summary>
	/// <description>
	/// The performer was terminated, if its effect item is disabled or destroyed.
	/// This structure make you feel easy to build your effect by components.
	/// </description>
	/// <seealso cref="EffectItem"/>
	/// <seealso cref="Union.Common.LoadableComponent"/>
	public class EffectAssistant : LoadableComponent {
		/// <summary>
		/// On/off default state.
		/// </summary>
		public bool IsOnDefault = true;

		/// <summary>
		/// mIsOn is the requested state. wasItOn is the last effective state (requested and
		/// started) that was reported to OnEffectIsChangedOnOff.
		/// </summary>
		private bool mIsOn;
		private bool wasItOn;
		
		/// <summary>
		/// Started or not.
		/// </summary>
		protected bool mIsStarted;

		/// <summary>
		/// Getting on/off state.
		/// </summary>
		public bool IsOn {
			get {
				// Reads as off until the effect has started, whatever was requested.
				return mIsOn && mIsStarted;
			} set {
				SetOn(value);
			}
		}

		/// <summary>
		/// Getting is started or not.
		/// </summary>
		public bool IsStarted {
			get {
				return mIsStarted;
			}
		}

		private EffectItem tcItem;

		/// <summary>
		/// Gets item that I am binding.
		/// You can check item's and performer's information.
		/// </summary>
		public EffectItem Item {
			get {
				return tcItem;
			}
		}


		private void AwakeGeneral() {

		}

		/// <summary>
		/// Sets on or off of an assistant.
		/// It won't trigger OnEffectIsChangedOnOff on same state.
		/// </summary>
		/// <param name="isOn">Is it turning on?</param>
		protected void SetOn(bool isOn) {
			if(mIsOn == isOn) {
				return;
			}
			mIsOn = isOn;
			RefreshOn();
		}

		private void RefreshOn() {
			bool isOn = mIsOn && mIsStarted;
			// Turning on before start fires no callback yet. It fires once, when OnEffectIsStarted
			// runs. Repeated start calls fire nothing more.
			if(isOn == wasItOn) {
				return;
			}
			wasItOn = isOn;

			OnEffectIsChangedOnOff();
		}

		/// <summary>
		/// Real main logic function shown up as state on/off changed.
		/// </summary>
		protected virtual void OnEffectIsChangedOnOff() {

		}


		private void LoadItem() {
			tcItem = this.LoadComponent<EffectItem>();
		}


		/// <summary>
		/// Does the process that as soon as effect has started in scene.
		/// </summary>
		public virtual void OnEffectIsStarted() {
			mIsStarted = true;
			RefreshOn();
		}
			
		protected override void OnComponentIsAwaking() {
			base.OnComponentIsAwaking();
			AwakeGeneral();
		}

		protected override void OnComponentIsLoading() {
			base.OnComponentIsLoading();
			LoadItem();
			// Without an item, nothing else would start this assistant, so it starts right away.
			if(tcItem == null) {
				OnEffectIsStarted();
			}
			// With IsOnDefault off, the assistant stays off until SetOn or IsOn turns it on.
			if(IsOnDefault) {
				SetOn(true);
			}
		}

		protected virtual void Update() {
		
		}
	}
}
