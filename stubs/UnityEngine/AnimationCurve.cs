// Stand-in for the Unity engine (UnityEngine): AnimationCurve and Keyframe, with the members the game calls.
// Evaluate is a cubic Hermite spline through the keys' values and tangents, holding the end values outside them.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		private float mTime;
		private float mValue;
		private float mInTangent;
		private float mOutTangent;

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			mTime = time;
			mValue = value;
			mInTangent = inTangent;
			mOutTangent = outTangent;
		}

		public float time { get { return mTime; } }
		public float value { get { return mValue; } }
		public float inTangent { get { return mInTangent; } }
		public float outTangent { get { return mOutTangent; } }
	}

	[Serializable]
	public class AnimationCurve
	{
		private Keyframe[] mKeys;

		public AnimationCurve(params Keyframe[] keys)
		{
			mKeys = (Keyframe[])keys.Clone();
			Array.Sort(mKeys, (k0, k1) => k0.time.CompareTo(k1.time));
		}

		public Keyframe[] keys { get { return (Keyframe[])mKeys.Clone(); } }

		/// From (timeStart, valueStart) to (timeEnd, valueEnd) with flat ends.
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}

		/// A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, tangent, tangent), new Keyframe(timeEnd, valueEnd, tangent, tangent));
		}

		public float Evaluate(float time)
		{
			if (mKeys.Length == 0)
				return 0f;
			if (time <= mKeys[0].time)
				return mKeys[0].value;
			int last = mKeys.Length - 1;
			if (time >= mKeys[last].time)
				return mKeys[last].value;
			int i = 1;
			while (mKeys[i].time < time)
				i++;
			Keyframe k0 = mKeys[i - 1];
			Keyframe k1 = mKeys[i];
			float dt = k1.time - k0.time;
			float s = (time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
				+ (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
		}
	}
}
