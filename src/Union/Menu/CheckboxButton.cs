/*
 * A toggle made of two buttons, one shown when on and one when off. IsOn swaps which one is
 * active, and IsClickedOn turns the assigned value into the opposite state. A callback fires only
 * when that changes the state. Start shows the matching button, because the IsOn setter returns
 * early when the value is unchanged.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Union.Menu {
	public class CheckboxButton: MonoBehaviour {
		
		public Button On;
		public Button Off;

		private bool mIsOn;
		public bool IsOnDefault;
		
		public EventTrigger.TriggerEvent OnCallback;
		public EventTrigger.TriggerEvent OffCallback;

		public CheckboxButton() {
		}

		public bool IsOn {
			get {
				return mIsOn;
			}
			set {
				if (mIsOn == value) {
					return;
				}
				mIsOn = value;
				if (On != null) {
					On.gameObject.SetActive(mIsOn);
				}
				if (Off != null) {
					Off.gameObject.SetActive(!mIsOn);
				}
			}
		}

		public bool IsClickedOn {
			set {
				// Example: assigning true while on switches off and fires OffCallback; assigning
				// true while off does nothing.
				bool onIsClicked = !value;
				if (mIsOn == onIsClicked) {
					return;
				}
				BaseEventData eventData = new BaseEventData(EventSystem.current);
				eventData.selectedObject = gameObject;
				IsOn = onIsClicked;
				if (IsOn) {
					if (OnCallback != null) {
						OnCallback.Invoke(eventData);
					}
				}
				else {
					if (OffCallback != null) {
						OffCallback.Invoke(eventData);
					}
				}
			}
		}

		public void Awake() {
			mIsOn = IsOnDefault;
		}

		public void Start() {
			if (On != null) {
				On.gameObject.SetActive(mIsOn);
			}
			if (Off != null) {
				Off.gameObject.SetActive(!mIsOn);
			}
		}
	}
}
