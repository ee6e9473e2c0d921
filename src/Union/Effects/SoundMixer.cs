/*
 * Plays random clips on several channels, with looping and with channels synced to another one.
 * Update works in four passes. It advances playing channels, replaying while loops remain and else
 * stopping. It then repeatedly stops synced channels whose sync channel had an event until a pass
 * stops nothing, starts a random clip on each idle channel allowed to start, and finally clears
 * every sync flag. IsSyncHappened is the per-frame signal: it is set when a channel is idle,
 * replays, finishes or is stopped.
 */
using System;
using UnityEngine;

using Union.Common;

namespace Union.Effects {
	
	public class SoundMixer: Item {
		private RandomList r;

		public SoundMixerChannel[] Channels = new SoundMixerChannel[0];
		public int LoopSynchIndex = -1;

		protected override void OnComponentIsLoading() {
			base.OnComponentIsLoading();
			r = GetComponent<RandomList>();
		}

		private void Update() {
			for (int i = 0; i < Channels.Length; i++) {
				SoundMixerChannel channel = Channels[i];
				if (channel.Active != null) {
					if (channel.Active.isPlaying) {
						// Debug text shows clip name, loops left and play position in thousandths
						// of the clip.
						channel.Debug = channel.Active.clip.name+" loop "+channel.ActiveLoopCounter+" at "+(channel.Active.timeSamples*1000/channel.Active.clip.samples);
						continue;
					}
					else {
						// Example: LoopCounter 3 → plays 3 times, then stops; 0 or 1 → plays once.
						channel.ActiveLoopCounter --;
						if (channel.ActiveLoopCounter > 0) {
							channel.IsSyncHappened = true;
							channel.Active.Play();
							channel.Debug = channel.Active.clip.name+" loop "+channel.ActiveLoopCounter+" at "+(channel.Active.timeSamples*1000/channel.Active.clip.samples);
							continue;
						}
						else {
							channel.Debug = channel.Active.clip.name+" STOPPED";
							channel.Active.Stop();
							channel.Active = null;
						}
					}
				}
				// Set initial sync state
				channel.IsSyncHappened = true;
			}
			// Repeats because a stopped channel raises its own flag, which may release channels
			// synced to it.
			for (;;) {
				bool stopped = false;
				for (int i = 0; i < Channels.Length; i++) {
					SoundMixerChannel channel = Channels[i];
					if (channel.Clips.Length == 0) {
						continue;
					}
					if (channel.SyncIndex >= 0 && channel.SyncIndex < Channels.Length) {
						SoundMixerChannel sync = Channels[channel.SyncIndex];
						if (!sync.IsSyncHappened) {
							continue;
						}
						if (channel.Active != null) {
							// A channel with no loops that is still playing is not cut off by its
							// sync channel.
							if (channel.LoopCounter <= 0 && channel.Active.isPlaying) {
								continue;
							}
							channel.Debug = "STOPPED for SYNC at "+channel.SyncIndex;
							channel.Active.Stop();
							channel.Active = null;
							// Force synchronization
							channel.IsSyncHappened = true;
							stopped = true;
						}
					}
					else {
						if (channel.Active != null) {
							continue;
						}
					}
				}
				if (!stopped) {
					break;
				}
			}
			for (int i = 0; i < Channels.Length; i++) {
				SoundMixerChannel channel = Channels[i];
				if (channel.Clips.Length == 0) {
					continue;
				}

				if (channel.SyncIndex >= 0 && channel.SyncIndex < Channels.Length) {
					SoundMixerChannel sync = Channels[channel.SyncIndex];
					if (!sync.IsSyncHappened) {
						continue;
					}
				}

				if (channel.Active != null) {
					continue;
				}
				
				// An index outside Clips plays nothing, so NoClipsNumber adds empty outcomes and
				// the channel retries next frame.
				int index = r.Range(0, channel.Clips.Length+channel.NoClipsNumber);
				if (index < 0 || index >= channel.Clips.Length) {
					continue;
				}
				AudioClip clip = channel.Clips[index];
				if (clip == null) {
					continue;
				}
				channel.Source.clip = clip;
				channel.Active = channel.Source;
				channel.ActiveLoopCounter = channel.LoopCounter;
				if (channel.Active != null) {
					channel.Active.Play();
					channel.Debug = channel.Active.clip.name+" loop "+channel.ActiveLoopCounter+" at "+(channel.Active.timeSamples*1000/channel.Active.clip.samples);
				}
				else {
					channel.Debug = "Nothing to play";
				}
			}
			for (int i = 0; i < Channels.Length; i++) {
				SoundMixerChannel channel = Channels[i];
				// Reset sync values
				channel.IsSyncHappened = false;
			}
		}

	}

	/// <summary>
	/// Inspector settings plus runtime state; a SyncIndex outside the channel array means no sync.
	/// </summary>
	[Serializable]
	public class SoundMixerChannel {

		public AudioSource Source;
		public AudioClip[] Clips;
		public int NoClipsNumber;
		public int LoopCounter;
		public string Debug;

		[NonSerialized] // Not serializable
		public AudioSource Active;
		[NonSerialized] // Not serializable
		public int ActiveLoopCounter;
		[NonSerialized][HideInInspector] // Not serializable
		public bool IsSyncHappened;

		public int SyncIndex = -1;

	}

}
