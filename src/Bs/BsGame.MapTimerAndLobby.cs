/*
 * Keeps the current map's per-layer sliding offsets and counted play time in the user's level
 * prefs, advances the map each frame, and runs a play timer that stops counting once no
 * interaction has been noticed for GameInfo.MapPlayChunkTimeLimit. The timer shares three fields:
 * mapTimerIsStarted gates counting, mapPlayTimer holds the counted time, and mapPlayLastChunkTimer
 * measures time since the last noticed interaction. The lobby half is a state machine held in
 * lobbyAction: LoadLobby prepares its visuals and buttons and enters Loading, SetLobby allows only
 * some transitions, and UpdateLobby hands the state and frame time to ProcessLobby.
 * SetLobbyFinishing records why the lobby ends and which level was picked, and the
 * IsLobbyFinishedBy queries report that reason once lobbyAction is Finished.
 */
using UnityEngine;
using UnityEngine.UI;
using Union.Common;

namespace Bs {
	public partial class BsGame : LoadableComponent, BsPerformanceListener {
		#region map
		/// <summary>
		/// Stores the level ID, one sliding per layer and the play time, then saves; it does
		/// nothing unless both a level and a map are current.
		/// </summary>
		private void SaveCurrentMapToUserPrefs() {
			if( CurrentLevel == null || CurrentMap == null )
				return;
			BsPersistenceUserLevelPrefs userPrefs = BsPersistenceGlobals.CurrentUserLevelPrefs;
			userPrefs.MapLevelID = CurrentLevel.LevelID;
			// The array is reallocated when missing or when its length differs from the layer
			// count, so afterwards it has exactly one slot per layer and a reused array is
			// overwritten in full below.
			if( userPrefs.MapSlidings == null )
				userPrefs.MapSlidings = new Vector2[CurrentMap.Layers.Length];
			else if( userPrefs.MapSlidings.Length != CurrentMap.Layers.Length )
				userPrefs.MapSlidings = new Vector2[CurrentMap.Layers.Length];
			if( xIsLog && ( xLog & xLogs.Map ) != 0 )
				xPrintLog( xLogs.Map, "SaveCurrentMapToUserPrefs" ).xPrintLog( "saved:"
					);
			// A null layer stores Vector2.zero, so every slot gets a value; with three layers
			// where layer 1 is null the result is {layer 0 sliding, zero, layer 2 sliding}.
			for( int i = 0 ; i < userPrefs.MapSlidings.Length ; i++ ) {
				if( i < CurrentMap.Layers.Length ) {
					BsMapLayer layer = CurrentMap.Layers[i];
					if( layer != null ) {
						userPrefs.MapSlidings[i] = layer.Sliding;
						continue;
					}
				}
				userPrefs.MapSlidings[i] = Vector2.zero;

			}
			if( xIsLog && ( xLog & xLogs.Map ) != 0 )
				xPrintLog( CurrentMap, true );
			// This is counted time only, so it excludes idle time beyond the chunk limit.
			userPrefs.MapPlayTime = mapPlayTimer;
			if( xIsLog && ( xLog & xLogs.Map ) != 0 )
				xPrintLog( ", play time:" ).xPrintLog( mapPlayTimer );
			if( xIsLog && ( xLog & xLogs.Map ) != 0 )
				xPrintLn();
			BsPersistenceGlobals.CurrentPrefs.SaveForced();
		}

		/// <summary>
		/// Resets the stored map to an empty ID, an empty sliding array and zero time, then saves;
		/// when no level ID is stored it returns early and no save happens.
		/// </summary>
		private void ClearCurrentMapToUserPrefs() {
			BsPersistenceUserLevelPrefs userPrefs = BsPersistenceGlobals.CurrentUserLevelPrefs;
			if( string.IsNullOrEmpty( userPrefs.MapLevelID ) )
				return;
			if( xIsLog && ( xLog & xLogs.Map ) != 0 )
				xPrintLog( xLogs.Map, "ClearCurrentMapToUserPrefs" ).xPrintLn(
				);
			userPrefs.MapLevelID = string.Empty;
			userPrefs.MapSlidings = new Vector2[0];
			userPrefs.MapPlayTime = 0;
			BsPersistenceGlobals.CurrentPrefs.SaveForced();
		}

		private void MixCurrentMap() {
			if( CurrentMap == null )
				return;
			CurrentMap.SetMixed( false );
			if( xIsLog && ( xLog & xLogs.Map ) != 0 )
				xPrintLog( xLogs.Map, "MixCurrentMap" ).xPrintLog( "new map:" ).xPrintLog( CurrentMap, true ).xPrintLn(
				);
		}



		/// <summary>
		/// Start and stop both reset the idle chunk, so counting resumes with a full allowance;
		/// neither touches mapPlayTimer, which only ClearMapPlayTimer zeroes.
		/// </summary>
		private void StartMapPlayTimer() {
			if( !mapTimerIsStarted ) {
				mapTimerIsStarted = true;
				if( xIsLog && ( xLog & ( xLogs.Map | xLogs.Benefit ) ) != 0 )
					xPrintLog( xLogs.Map | xLogs.Benefit, "StartMapPlayTimer" ).xPrintLn(
				);
			}
			mapPlayLastChunkTimer = 0;
		}

		private void StopMapPlayTimer() {
			if( mapTimerIsStarted ) {
				mapTimerIsStarted = false;
				if( xIsLog && ( xLog & ( xLogs.Map | xLogs.Benefit ) ) != 0 )
					xPrintLog( xLogs.Map | xLogs.Benefit, "StopMapPlayTimer" ).xPrintLn(
				);
			}
			mapPlayLastChunkTimer = 0;
		}

		private void ClearMapPlayTimer() {
			mapTimerIsStarted = false;
			mapPlayTimer = 0;
			mapPlayLastChunkTimer = 0;
		}

		/// <summary>
		/// Pause and unpause flip only the running flag and keep mapPlayLastChunkTimer, so idle
		/// time measured before a pause still counts toward the limit after unpausing.
		/// </summary>
		private void PausePlayTimer() {
			if( mapTimerIsStarted ) {
				mapTimerIsStarted = false;
				if( xIsLog && ( xLog & ( xLogs.Map | xLogs.Benefit ) ) != 0 )
					xPrintLog( xLogs.Map | xLogs.Benefit, "PausePlayTimer" ).xPrintLn(
				);
			}
		}

		private void UnpausePlayTimer() {
			if( !mapTimerIsStarted ) {
				mapTimerIsStarted = true;
				if( xIsLog && ( xLog & ( xLogs.Map | xLogs.Benefit ) ) != 0 )
					xPrintLog( xLogs.Map | xLogs.Benefit, "UnpausePlayTimer" ).xPrintLn(
				);
			}
		}

		/// <summary>
		/// True when the timer is not running, the game is paused, or idle time has reached the
		/// chunk limit.
		/// </summary>
		public bool IsPlayTimerHalted() {
			if( !mapTimerIsStarted || IsPaused )
				return true;
			return mapPlayLastChunkTimer >= GameInfo.MapPlayChunkTimeLimit;
		}

		/// <summary>
		/// An interaction resets the idle chunk to zero, which lets UpdateCurrentMap add to
		/// mapPlayTimer again on its next frame; the log reports how long counting stood still, the
		/// part of the chunk beyond the limit.
		/// </summary>
		private void NoticeMapAboutGameInteractionWasHappened() {
			if( mapPlayLastChunkTimer != 0 ) {
				if( xIsLog && ( xLog & ( xLogs.Map | xLogs.Benefit ) ) != 0 ) {
					if( mapPlayLastChunkTimer > GameInfo.MapPlayChunkTimeLimit )
						xPrintLog( xLogs.Map | xLogs.Benefit, "NoticeMapAboutGameInteractionWasHappened" ).xPrintLog( "play timer paused for:"
							).xPrintLog( mapPlayLastChunkTimer - GameInfo.MapPlayChunkTimeLimit ).xPrintLog( ", play time:" ).xPrintLog( mapPlayTimer
							).xPrintLn(
					);
				}
				mapPlayLastChunkTimer = 0;
			}
		}
		
		private void UpdateCurrentMap() {
			if( CurrentMap == null )
				return;
			// Control and map update every frame, whether or not the play timer runs.
			CurrentMap.UpdateControl();
			CurrentMap.UpdateMap();
			// play sec timer
			if( mapTimerIsStarted && !IsPaused ) {
				float oldLastChunkTimer = mapPlayLastChunkTimer;
				// Example with a limit of 30: the chunk at 29.9 plus an UpdateTime of 0.2 gives
				// 30.1, which is over the limit, so this frame's 0.2 is not added and nothing more
				// is added until the chunk is reset.
				mapPlayLastChunkTimer += UpdateTime;
				if( mapPlayLastChunkTimer <= GameInfo.MapPlayChunkTimeLimit )
					mapPlayTimer += UpdateTime;
				if( xIsLog && ( xLog & ( xLogs.Map | xLogs.Benefit ) ) != 0 ) {
					// Logs only on the frame where the chunk first crosses the limit.
					if( oldLastChunkTimer <= GameInfo.MapPlayChunkTimeLimit && mapPlayLastChunkTimer > GameInfo.MapPlayChunkTimeLimit )
						xPrintLog( xLogs.Map | xLogs.Benefit, "UpdateCurrentMap" ).xPrintLog( "play timer pause at:"
							).xPrintLog( mapPlayTimer ).xPrintLn(
					);
				}
			}
		}
		#endregion

		#region lobby

		/// <summary>
		/// Current lobby state; LoadLobby, SetLobby and SetLobbyFinishing change it and UpdateLobby
		/// passes it to ProcessLobby.
		/// </summary>
		LobbyActions lobbyAction {
			get;
			set;
		}

		/// <summary>
		/// Reason the lobby ended, read by the IsLobbyFinishedBy queries and
		/// GetLevelOfLobbyFinished.
		/// </summary>
		enum LobbyFinishings {
			NotSelected,
			LevelToPlay,
			Settings,
			Trophies,
			Exit
		}

		private void LoadLobby() {
			if( xIsLog && ( xLog & xLogs.Lobby ) != 0 )
				xPrintLog( xLogs.Lobby, "LoadLobby" ).xPrintLn(
			);

			// Each visual is optional and skipped when null.
			if( Lobby.Canvas != null ) {
				Lobby.Canvas.LoadComponent();
				Lobby.Canvas.Transform.LoadHy();
				Lobby.Canvas.Transform.RefreshAllTransform( false );
			}
			if( Lobby.BGSprite != null )
				Lobby.BGSprite.LoadComponent();
			if( Lobby.ContainerSprite != null )
				Lobby.ContainerSprite.LoadAllComponents();
			if( Lobby.PackageNameSprite != null )
				Lobby.PackageNameSprite.LoadComponent();
			if( Lobby.PackageLockedIcon != null )
				Lobby.PackageLockedIcon.LoadComponent();
			if( Lobby.PackageReadyIcon != null )
				Lobby.PackageReadyIcon.LoadComponent();
			if( Lobby.PackageNewIcon != null )
				Lobby.PackageNewIcon.LoadComponent();
			if( Lobby.PackageZoomedNameSprite != null )
				Lobby.PackageZoomedNameSprite.LoadComponent();
			if( Lobby.LevelIcon != null )
				Lobby.LevelIcon.LoadAllComponents();

			AddButtonToUI( Lobby.TopText, false );
			AddButtonToUI( Lobby.BottomText, false );
			AddButtonToUI( Lobby.PlayButton, false );
			AddButtonToUI( Lobby.NextPage, false );
			AddButtonToUI( Lobby.PrevPage, false );
			AddButtonToUI( Lobby.BackButton, false );
			AddButtonToUI( Lobby.SettingsButton, false );
			AddButtonToUI( Lobby.TrophiesButton, false );
			AddButtonToUI( Lobby.ExitButton, false );
			AddButtonToUI( Lobby.ShopButton, false );

			AddButtonToUI( Lobby.MyPhotosButton, false );
			AddButtonToUI( Lobby.MyPhotosInsertButton, false );
			AddButtonToUI( Lobby.MyPhotosInsertText, false );

			// Pending presses are cleared before entering Loading, so the lobby starts with no
			// recorded interaction.
			ClearPressedInteractionsOnLobby();
			ClearUIButtonInteractions();

			lobbyAction = LobbyActions.Loading;
			lobbyFinishing = LobbyFinishings.NotSelected;
		}

		/// <summary>
		/// Accepts only Standby to Reloading or Off, Off to Reloading or Standby, and Finished to
		/// Reloading or Off; any other current state returns false with nothing changed. On success
		/// ProcessLobby runs once with zero elapsed time. The log shows the requested action even
		/// when it is rejected.
		/// </summary>
		private bool SetLobby( LobbyActions newAction ) {
			if( xIsLog && ( xLog & xLogs.Lobby ) != 0 )
				xPrintLog( xLogs.Lobby, "SetLobby" ).xPrintLog( "new action:"
					).xPrintLog( newAction ).xPrintLn(
			);
			switch( lobbyAction ) {
				case LobbyActions.Standby:
				if( newAction != LobbyActions.Reloading && newAction != LobbyActions.Off )
					return false;
				break;
				case LobbyActions.Off:
				if( newAction != LobbyActions.Reloading && newAction != LobbyActions.Standby )
					return false;
				break;
				case LobbyActions.Finished:
				if( newAction != LobbyActions.Reloading && newAction != LobbyActions.Off )
					return false;
				break;
				default:
				return false;
			}
			ProcessLobby( newAction, 0f );
			return true;
		}
		
		private bool IsLobbyReadyToReload() {
			if( lobbyAction == LobbyActions.Off ||
				lobbyAction == LobbyActions.Standby ||
				lobbyAction == LobbyActions.Zoomed )
				return true;
			return false;
		}

		private bool IsLobbyReadyToFadeIn() {
			if( lobbyAction == LobbyActions.Standby ||
				lobbyAction == LobbyActions.Zoomed )
				return true;
			return false;
		}

		/// <summary>
		/// Enters Finishing, not Finished, so the IsLobbyFinishedBy queries stay false until
		/// lobbyAction becomes Finished; level defaults to null for finishings that pick no level.
		/// </summary>
		private void SetLobbyFinishing( LobbyFinishings finishing, BsLobbyLevel level = null ) {
			lobbyAction = LobbyActions.Finishing;
			lobbyFinishing = finishing;
			lobbyFinishedLevel = level;
		}

		private bool IsLobbyFinishedByLevelToPlay() {
			if( lobbyAction != LobbyActions.Finished )
				return false;
			return lobbyFinishing == LobbyFinishings.LevelToPlay;
		}

		/// <summary>
		/// Checks only the reason and not lobbyAction, so the level is already returned during
		/// Finishing.
		/// </summary>
		private BsLobbyLevel GetLevelOfLobbyFinished() {
			if( lobbyFinishing != LobbyFinishings.LevelToPlay )
				return null;
			return lobbyFinishedLevel;
		}

		private bool IsLobbyFinishedBySettings() {
			if( lobbyAction != LobbyActions.Finished )
				return false;
			return lobbyFinishing == LobbyFinishings.Settings;
		}

		private bool IsLobbyFinishedByTrophies() {
			if( lobbyAction != LobbyActions.Finished )
				return false;
			return lobbyFinishing == LobbyFinishings.Trophies;
		}


		/// <summary>
		/// Per-frame step with the frame's elapsed time; the overload below steps the same state
		/// with zero elapsed time.
		/// </summary>
		private void UpdateLobby() {
			ProcessLobby( lobbyAction, PerformanceTime );
		}

		private void ProcessLobby() {
			ProcessLobby( lobbyAction, 0f );
		}

		#endregion
	}
}
