using Union.Common;
using UnityEngine;

namespace Union.Effects {
	/// <summary>
	/// This kind of item controls specific effect.
	/// </summary>
	/// <description>
	/// The item was terminated, if its perfomer is disabled or destroyed.
	/// </description>
	/// <seealso cref="EffectAssistant"/>
	/// <seealso cref="Union.Common.Item"/>
	public class EffectItem : Item {
		
		private EffectAssistant tcAssistant;

		/// <summary>
		/// Gets performer that I am binding.
		/// It would be null if there's no performer found while it is loading.
		/// </summary>
		public EffectAssistant Effect {
			get {
				return tcAssistant;
			}
		}

		private void LoadAssistant() {
			// This stays null when no assistant is found, so every use checks for null.
			tcAssistant = this.LoadComponent<EffectAssistant>();
		}

		public override void OnActionEnter() {
			base.OnActionEnter();
			// Before the scene has started, the assistant is started through
			// OnEffectIsStartedInScene instead.
			if(Scene.IsStarted && tcAssistant != null) {
				tcAssistant.OnEffectIsStarted();
			}
		}

		public virtual void OnEffectIsStartedInScene() {
			if(tcAssistant != null) {
				tcAssistant.OnEffectIsStarted();
			}
		}


		protected override void OnComponentIsLoading() {
			base.OnComponentIsLoading();
			LoadAssistant();
		}
	}
}
