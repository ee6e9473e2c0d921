// Stand-in for the Unity engine (UnityEngine): ParticleSystem. No particles are simulated; the modules keep their values
// in the system (as in Unity, a module is a handle: setting through a copy changes the system) and Play/Stop keep the state.
// As Unity's, a system that does not loop stops by itself once its duration and its particles' start lifetime have passed
// on the game clock (Unity's defaults: looping, 5 s, 5 s).
namespace UnityEngine
{
	public enum ParticleSystemShapeType
	{
		Cone = 4,
		Box = 5,
		MeshRenderer = 13,
		SkinnedMeshRenderer = 14,
		BoxShell = 15,
		BoxEdge = 16,
		Rectangle = 18,
		Sprite = 19,
		SpriteRenderer = 20,
	}

	public enum ParticleSystemCurveMode
	{
		Constant = 0,
		TwoConstants = 3,
	}

	public enum ParticleSystemGradientMode
	{
		Color = 0,
		TwoColors = 2,
	}

	public sealed class ParticleSystem : Component
	{
		private bool mIsPlaying;
		private float mStartTime;
		private bool mLoop = true;
		private float mDuration = 5f;
		private MinMaxCurve mStartLifetime = new MinMaxCurve(5f);
		private MinMaxGradient mStartColor = new MinMaxGradient(Color.white);
		private MinMaxCurve mRateOverTime = new MinMaxCurve(10f);
		private ParticleSystemShapeType mShapeType = ParticleSystemShapeType.Cone;
		private Vector3 mShapeScale = Vector3.one;
		private SpriteRenderer mShapeSpriteRenderer;
		private Sprite mShapeSprite;
		private MinMaxGradient mColorBySpeed = new MinMaxGradient(Color.white);

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }
		public ColorBySpeedModule colorBySpeed { get { return new ColorBySpeedModule(this); } }

		////-- the longest lifetime of a particle born at the end of the duration
		private float LongestLifetime
		{
			get { return mStartLifetime.mode == ParticleSystemCurveMode.TwoConstants ? mStartLifetime.constantMax : mStartLifetime.constant; }
		}

		public bool isPlaying
		{
			get { return mIsPlaying && (mLoop || Time.time - mStartTime < mDuration + LongestLifetime); }
		}

		////-- as Unity's, Play goes on with a system that is playing and starts one that is not
		public void Play()
		{
			if (!isPlaying) { mStartTime = Time.time; }
			mIsPlaying = true;
		}

		public void Stop() { mIsPlaying = false; }
		public void Clear() { }
		public bool IsAlive() { return isPlaying; }

		#region Modules
		public struct MainModule
		{
			private ParticleSystem mSystem;
			internal MainModule(ParticleSystem system) { mSystem = system; }

			public MinMaxGradient startColor
			{
				get { return mSystem.mStartColor; }
				set { mSystem.mStartColor = value; }
			}

			public bool loop
			{
				get { return mSystem.mLoop; }
				set { mSystem.mLoop = value; }
			}

			public float duration
			{
				get { return mSystem.mDuration; }
				set { mSystem.mDuration = value; }
			}

			public MinMaxCurve startLifetime
			{
				get { return mSystem.mStartLifetime; }
				set { mSystem.mStartLifetime = value; }
			}
		}

		public struct EmissionModule
		{
			private ParticleSystem mSystem;
			internal EmissionModule(ParticleSystem system) { mSystem = system; }

			public MinMaxCurve rateOverTime
			{
				get { return mSystem.mRateOverTime; }
				set { mSystem.mRateOverTime = value; }
			}
		}

		public struct ShapeModule
		{
			private ParticleSystem mSystem;
			internal ShapeModule(ParticleSystem system) { mSystem = system; }

			public ParticleSystemShapeType shapeType
			{
				get { return mSystem.mShapeType; }
				set { mSystem.mShapeType = value; }
			}

			public Vector3 scale
			{
				get { return mSystem.mShapeScale; }
				set { mSystem.mShapeScale = value; }
			}

			public SpriteRenderer spriteRenderer
			{
				get { return mSystem.mShapeSpriteRenderer; }
				set { mSystem.mShapeSpriteRenderer = value; }
			}

			public Sprite sprite
			{
				get { return mSystem.mShapeSprite; }
				set { mSystem.mShapeSprite = value; }
			}
		}

		public struct ColorBySpeedModule
		{
			private ParticleSystem mSystem;
			internal ColorBySpeedModule(ParticleSystem system) { mSystem = system; }

			public MinMaxGradient color
			{
				get { return mSystem.mColorBySpeed; }
				set { mSystem.mColorBySpeed = value; }
			}
		}

		public struct MinMaxCurve
		{
			public MinMaxCurve(float constant) : this()
			{
				mode = ParticleSystemCurveMode.Constant;
				this.constant = constant;
			}

			public ParticleSystemCurveMode mode { get; set; }
			public float constant { get; set; }
			public float constantMin { get; set; }
			public float constantMax { get; set; }
		}

		public struct MinMaxGradient
		{
			public MinMaxGradient(Color color) : this()
			{
				mode = ParticleSystemGradientMode.Color;
				this.color = color;
			}

			public ParticleSystemGradientMode mode { get; set; }
			public Color color { get; set; }
			public Color colorMin { get; set; }
		}
		#endregion
	}
}
