using UnityEngine;

namespace Bs.Host
{
	////-- phone
	////
	//// purpose: what a phone's engine gives the game that a desktop's does not: the engine reports an Android player, the
	//// sensor reports gravity (the phone lying face up until it is tilted), and a finger on the screen comes as one
	//// touch whose phase goes Began, Moved or Stationary, Ended frame by frame (the mouse follows it, as Unity's
	//// simulated mouse does)
	internal class Phone
	{
		#region members

		public static readonly Vector3 LyingFaceUp = new Vector3(0f, 0f, -1f);

		private bool mIsDown;
		private Vector2 mPosition;

		#endregion

		#region engine

		public void Start()
		{
			EngineHost.Platform = RuntimePlatform.Android;
			EngineHost.SetAcceleration(LyingFaceUp);
			mIsDown = false;
		}

		////-- the touches of the next frame, from where the finger is and whether it is on the screen
		public void Touch(Vector2 position, bool isDown)
		{
			if (!isDown && !mIsDown)
			{
				EngineHost.SetTouches();
				return;
			}
			var touch = new Touch();
			touch.fingerId = 0;
			touch.position = position;
			touch.deltaPosition = mIsDown ? position - mPosition : Vector2.zero;
			if (!isDown)
			{
				touch.phase = TouchPhase.Ended;
			}
			else if (!mIsDown)
			{
				touch.phase = TouchPhase.Began;
			}
			else
			{
				touch.phase = touch.deltaPosition != Vector2.zero ? TouchPhase.Moved : TouchPhase.Stationary;
			}
			mIsDown = isDown;
			mPosition = position;
			EngineHost.SetTouches(touch);
		}

		#endregion
	}
}
