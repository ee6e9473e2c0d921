using UnityEngine;
using Union.Menu;

namespace Bs.Host
{
	////-- transition animation
	////
	//// purpose: the editor's animation of a menu transition, whose event at the end of the clip calls FinishIt: no
	//// transition in the project ends by itself, so the scene's animation plays for Length seconds of the transition
	//// and ends it
	internal class TransitionAnimation : MonoBehaviour
	{
		#region members

		public float Length = 0.5f;

		private MenuTransition mTransition;
		private float mTime;

		#endregion

		#region messages

		private void Awake()
		{
			mTransition = GetComponent<MenuTransition>();
		}

		private void Update()
		{
			var status = mTransition.CurrentStatus;
			if (status != MenuTransition.ControlStatus.TransitionBegin && status != MenuTransition.ControlStatus.Transition)
			{
				mTime = 0f;
				return;
			}
			mTime += Time.unscaledDeltaTime;
			if (mTime >= Length)
			{
				mTime = 0f;
				mTransition.FinishIt();
			}
		}

		#endregion
	}
}
