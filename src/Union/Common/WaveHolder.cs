using UnityEngine;

namespace Union.Common {
	/// <summary>
	/// Wave holder can use it to manage its wave layer list.
	/// However, you can disable it if you don't need.
	/// </summary>
	[AddComponentMenu("Union/Wave/Holder")]
	public class WaveHolder : LoadableComponent {
		/// <summary>
		/// Random can be used while loading.
		/// </summary>
		public RandomList Random;

		private WaveLayer[] mWaveLayers;
		/// <summary>
		/// Getting wave layer list.
		/// </summary>
		public WaveLayer[] WaveLayers {
			get {
				// Loads the layers lazily, so reading WaveLayers before loading still gives the
				// layer list.
				if(mWaveLayers == null) {
					RefreshWaves();
				}
				return mWaveLayers; 
			}
		}

		/// <summary>
		/// Updates wave layers each frame, if it is on.
		/// </summary>
		public bool IsUpdatingWaveLayers = true;

		/// <summary>
		/// Do seek module on hierarchy or not.
		/// Off seeking hierarchy means seeking module among all of the components.
		/// </summary>
		public bool AreWaveLayersOnHy = true;


		private void LoadWaves() {
			RefreshWaves();
		}

		/// <summary>
		/// Refreshes the wave list.
		/// </summary>
		public void RefreshWaves() {
			// The flag is read only here, so changing it takes effect on the next RefreshWaves.
			if(AreWaveLayersOnHy) {
				mWaveLayers = this.LoadChildren<WaveLayer>();
			} else {
				mWaveLayers = this.LoadComponents<WaveLayer>();
			}

			// The random list is reapplied after every refresh so that newly found layers also
			// receive it.
			if(Random != null) {
				SetRandom(Random);
			}
		}

		/// <summary>
		/// Sets random to all wave layers.
		/// </summary>
		/// <param name="newRandom">New random.</param>
		public void SetRandom(RandomList newRandom) {
			foreach(WaveLayer wave in WaveLayers) {
				wave.SetRandom(newRandom);
			}
		}

		/// <summary>
		/// Updates each wave layer.
		/// </summary>
		/// <param name="deltaTime">Delta time.</param>
		public void UpdateWaves(float deltaTime) {
			foreach(WaveLayer wave in WaveLayers) {
				// Inactive layers stay in the list but are not updated while inactive.
				if(wave.gameObject.activeInHierarchy) {
					wave.UpdateWave(deltaTime);
				}
			}
			
		}

		protected override void OnComponentIsLoading() {
			base.OnComponentIsLoading();
			LoadWaves();
		}

		protected virtual void Update() {
			// Turn this off to drive UpdateWaves manually with your own delta time.
			if(IsUpdatingWaveLayers) {
				UpdateWaves(Time.deltaTime);
			}
		}
	}
}
