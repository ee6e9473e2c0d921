/*
 * Runs a scene-level state machine over the Actions values, chooses and cycles background game
 * music, and loads and updates child Session objects. The Scene base hooks drive it. The loading
 * hook sets Loading. The started hook loads the current level, adopts or instantiates child
 * sessions and enters Start. The per-frame hook advances the action timer and updates sessions
 * unless an attached menu is disabled. Game-menu callbacks fade the screen and move between Start
 * and Iddle, saving progress when leaving an active action. Subclasses steer every step through
 * OnSessionIsProcessingAction, whose returned action is fed back into ProcessActions until it
 * stops changing.
 */
using System;
using UnityEngine;
using Union.Common;
using Union.Menu;
using Union.Menu.Proto;
using Union.Visuals;

namespace Union.Session
{
    [AddComponentMenu("Union/Session/Scene")]
    public class SessionScene : Scene, GameMenuListener
    {
        #region Declarations

        /// <summary>
        /// Steps of the scene's action machine; ProcessActions gives Start its own setup and
        /// handles every other value only through the OnSessionIsProcessingAction override.
        /// </summary>
        public enum Actions
        {
            Awake,
            Loading,
            Start,
            Iddle
        }

        /// <summary>
        /// Optional menu. When set, it receives transitions and the current music name, and the
        /// per-frame update is skipped while it reports disabled.
        /// </summary>
        public SessionMenu Menu;
        /// <summary>
        /// Track names the game-music cycling picks from; when empty, every music-selection method
        /// returns without choosing anything.
        /// </summary>
        public string[] GameMusics = new string[] { };
        public string BonusMusic;
        public string TransitionToHome;
        public string TransitionToGameOver;
        public string TransitionToLevelComplete;
        public string TransitionToRules;
        /// <summary>
        /// Random source used to pick a track whenever no valid index is chosen yet.
        /// </summary>
        public RandomList GeneralRandomList;
        /// <summary>
        /// Current action; changed only through ProcessActions and the helpers that call it.
        /// </summary>
        private SessionScene.Actions action;
        /// <summary>
        /// Index into GameMusics of the chosen track, or -1 when none is chosen; the music methods
        /// wrap it back to 0 past the last track.
        /// </summary>
        private int mGameMusicIndex = -1;
        /// <summary>
        /// Level index cached by StartLevel and written back to the user prefs by SaveLevel.
        /// </summary>
        private int mCurrentLevelIndex = -1;
        /// <summary>
        /// Seconds and UpdateActions calls spent in the current action; ProcessActions resets both
        /// to zero whenever the action changes.
        /// </summary>
        private float actionTimer = 0f;
        private int actionUpdateCounter = 0;
        /// <summary>
        /// Set by ClickJustHappened and cleared each time the Start action runs.
        /// </summary>
        private bool isClickHappened = false;
        /// <summary>
        /// Turns on the Debug.Log traces of action changes and music decisions.
        /// </summary>
        public bool xIsConsolLogOnActions = false;

        #endregion

        #region Methods

        #region Manager

        public SessionScene.Actions CurrentAction
        {
            get
            {
                return this.action;
            }
        }

        /// <summary>
        /// Reads the fader from the main camera; the cast throws if the main camera is not an
        /// OrthoCamera.
        /// </summary>
        public FaderSprite Fader
        {
            get
            {
                OrthoCamera orthoCamera = (OrthoCamera)Globals.Current.MainCamera;
                return orthoCamera.FaderSprite;
            }
        }

        #region Action

        /// <summary>
        /// Runs one ProcessActions pass on Loading, so the override sees that action right after
        /// the loading hook.
        /// </summary>
        private void LoadActions()
        {
            this.action = SessionScene.Actions.Loading;
            this.ProcessActions();
        }

        /// <summary>
        /// Chooses a random starting index, then runs the Start action, whose setup calls
        /// DetectCurrentGameMusic and may replace that index.
        /// </summary>
        private void StartActions()
        {
            if (this.GameMusics.Length > 0)
            {
                this.mGameMusicIndex = this.GeneralRandomList.Range(0, this.GameMusics.Length);
            }
            else
            {
                this.mGameMusicIndex = -1;
            }

            this.action = SessionScene.Actions.Start;
            this.ProcessActions();
        }

        /// <summary>
        /// Called once per frame from the update hook: the timer and counter grow while the action
        /// holds, and the override is asked again with the current action.
        /// </summary>
        private void UpdateActions()
        {
            this.actionTimer += Time.deltaTime;
            this.actionUpdateCounter++;
            this.ProcessActions();
        }

        public void ProcessActions()
        {
            this.ProcessActions(this.action);
        }

        /// <summary>
        /// Sets the requested action, then loops: each pass hands the action to the override (Start
        /// also runs its setup), and the loop ends only when a pass returns the action it started
        /// with. Example with the base override, which returns its argument: a call with Start runs
        /// the setup, the unchanged Start becomes Iddle, the next pass sees Iddle, resets the timer
        /// and stops. An override must settle on a value or the loop never ends.
        /// </summary>
        public void ProcessActions(SessionScene.Actions newAction)
        {
            SessionScene.Actions _lastAction = this.action;
            this.action = newAction;
            while (true)
            {
                // A call with the action already current is not a change, so the timer and counter
                // keep running; each real change optionally logs, then resets both.
                if (this.action != _lastAction)
                {
                    if (this.xIsConsolLogOnActions)
                    {
                        Debug.Log("G&Q: ProcessActions(): New action:" + this.action + ", last:" + _lastAction);
                    }
                    _lastAction = this.action;
                    this.actionTimer = 0.0f;
                    this.actionUpdateCounter = 0;
                }
                switch (this.action)
                {
                    case SessionScene.Actions.Awake:
                        this.action = this.OnSessionIsProcessingAction(this.action);
                        break;
                    case SessionScene.Actions.Loading:
                        this.action = this.OnSessionIsProcessingAction(this.action);
                        break;
                    case SessionScene.Actions.Start:
                        // Battery saving is started and paused right away on the global camera;
                        // the click flag and music index are refreshed before the fader is set and
                        // the override runs, so the override sees the new state.
                        this.StartBatterySaving();
                        this.PauseBatterySaving();

                        this.isClickHappened = false;
                        this.DetectCurrentGameMusic();
                        this.Fader.IsFadedOut = true;
                        this.action = this.OnSessionIsProcessingAction(this.action);
                        // Start is a one-pass step: unless the override chose another action, it
                        // falls through to Iddle, which triggers one more pass.
                        if (this.action == SessionScene.Actions.Start)
                        {
                            this.action = SessionScene.Actions.Iddle;
                        }
                        break;
                    default:
                        this.action = this.OnSessionIsProcessingAction(this.action);
                        break;
                }
                // Stop once a pass leaves the action unchanged; otherwise loop to handle the new
                // one.
                if (this.action == _lastAction)
                {
                    break;
                }
            }
        }

        #region User interaction

        /// <summary>
        /// Records a click; the flag stays set until the Start action runs again.
        /// </summary>
        public void ClickJustHappened()
        {
            if (this.xIsConsolLogOnActions)
            {
                Debug.Log("G&Q: ClickJustHappened: Is click only happened:" + this.isClickHappened);
            }
            this.isClickHappened = true;
        }

        #endregion

        #region Scenes

        public void GoToHome()
        {
            if (this.xIsConsolLogOnActions)
            {
                Debug.Log("G&Q: GoToHome: Just requested");
            }

            if (this.action == SessionScene.Actions.Iddle)
            {
                return;
            }

            if (string.IsNullOrEmpty(this.TransitionToHome))
            {
                return;
            }
        }

        public void GoToRules()
        {
            if (this.xIsConsolLogOnActions)
            {
                Debug.Log("G&Q: GoToRules: Just requested");
            }

            if (this.action == SessionScene.Actions.Iddle)
            {
                return;
            }

            if (string.IsNullOrEmpty(this.TransitionToRules))
            {
                return;
            }
        }

        /// <summary>
        /// Ignores empty names and routes the transition through the menu when one is attached,
        /// otherwise through the global transition control.
        /// </summary>
        public void TransitionTo(string transition)
        {
            if (string.IsNullOrEmpty(transition))
            {
                return;
            }

            if (this.Menu != null)
            {
                this.Menu.TransitionTo(transition);
            }
            else
            {
                Globals.Current.TransitionMenuControl.TransitionTo(transition);
            }
        }

        #endregion

        #region Music

        /// <summary>
        /// Stops the current music and moves the index to the following track without playing it,
        /// only storing its name in the menu. With no chosen index a random one is picked;
        /// otherwise it steps forward and wraps, so with 3 tracks index 2 becomes 0. Does nothing
        /// when the list is null or empty.
        /// </summary>
        public void StopAndSetNextMusic()
        {
            if (this.GameMusics == null)
            {
                return;
            }
            if (this.GameMusics.Length <= 0)
            {
                return;
            }

            // StopMusic also writes the stop name into the menu, which the next track's name
            // overwrites below.
            this.StopMusic();
            if (this.mGameMusicIndex < 0)
            {
                this.mGameMusicIndex = this.GeneralRandomList.Range(0, this.GameMusics.Length);
            }
            else
            {
                this.mGameMusicIndex++;
                if (this.mGameMusicIndex >= this.GameMusics.Length)
                {
                    this.mGameMusicIndex = 0;
                }
            }

            if (this.Menu != null)
            {
                this.Menu.MusicName = this.GameMusics[this.mGameMusicIndex];
            }

            if (this.xIsConsolLogOnActions)
            {
                Debug.Log("MUSIC: Stop and set next game music ready:" + this.GameMusics[this.mGameMusicIndex] + ", current game music index:" + this.mGameMusicIndex);
            }
        }

        /// <summary>
        /// Plays the named track or, for the menu's stop name, stops the music; either way the menu
        /// remembers the name so its state matches what was requested. Empty names are ignored.
        /// </summary>
        public void PlayMusic(string musicName)
        {
            if (string.IsNullOrEmpty(musicName))
            {
                return;
            }

            if (musicName == Union.Menu.Menu.StopMusicName)
            {
                if (this.xIsConsolLogOnActions)
                {
                    Debug.Log("MUSIC: Stop music:" + Globals.PersistenceGlobals.CurrentMusic + ", current game music index:" + this.mGameMusicIndex);
                }
                Globals.PersistenceGlobals.StopMusic();
            }
            else
            {
                if (this.xIsConsolLogOnActions)
                {
                    Debug.Log("MUSIC: Play music:" + musicName + ", current game music index:" + this.mGameMusicIndex);
                }
                Globals.PersistenceGlobals.PlayMusic(musicName);
            }

            if (this.Menu != null)
            {
                this.Menu.MusicName = musicName;
            }
        }

        public void StopMusic()
        {
            this.PlayMusic(Union.Menu.Menu.StopMusicName);
        }

        /// <summary>
        /// Points the index at the track already playing, falling back to the menu's remembered
        /// track, so running Start again keeps the music that is on. The playing track wins when
        /// both match list entries, only the first match counts when names repeat, and with no
        /// match the index becomes -1.
        /// </summary>
        private void DetectCurrentGameMusic()
        {
            if (this.GameMusics == null)
            {
                return;
            }
            if (this.GameMusics.Length <= 0)
            {
                return;
            }

            string currentMusicName = Globals.PersistenceGlobals.CurrentMusic;
            if (!string.IsNullOrEmpty(currentMusicName))
            {
                for (int i=0; i<this.GameMusics.Length; i++)
                {
                    if (currentMusicName == this.GameMusics[i])
                    {
                        if (this.xIsConsolLogOnActions)
                        {
                            Debug.Log("MUSIC: Detected game music:" + currentMusicName + ", i:" + i);
                        }
                        this.mGameMusicIndex = i;
                        return;
                    }
                }
            }

            if (this.Menu != null && !string.IsNullOrEmpty(this.Menu.MusicName))
            {
                for (int i = 0; i < this.GameMusics.Length; i++)
                {
                    if (this.Menu.MusicName == this.GameMusics[i])
                    {
                        if (this.xIsConsolLogOnActions)
                        {
                            Debug.Log("MUSIC: Game music from menu:" + this.Menu.MusicName + ", i:" + i);
                        }
                        this.mGameMusicIndex = i;
                        return;
                    }
                }
            }

            this.mGameMusicIndex = -1;
        }

        /// <summary>
        /// Returns the chosen track name, or null for a null or empty list. An index outside the
        /// list, such as -1 after detection failed, is first replaced by a random pick, so this
        /// getter can change the state.
        /// </summary>
        public string GetCurrentGameMusic()
        {
            if (this.GameMusics == null)
            {
                return null;
            }
            if (this.GameMusics.Length <= 0)
            {
                return null;
            }
            if ((this.mGameMusicIndex < 0) || (this.mGameMusicIndex >= this.GameMusics.Length))
            {
                this.mGameMusicIndex = this.GeneralRandomList.Range(0, this.GameMusics.Length);
            }
            
            return this.GameMusics[this.mGameMusicIndex];
        }

        public bool IsMusicFadingOrLoading()
        {
            return Globals.PersistenceGlobals.IsMusicFadingOrLoading();
        }

        /// <summary>
        /// Polled to advance the playlist. It returns early when no track is available, when
        /// IsMusicPlaying(false) reports false, or when the scene is paused. Otherwise it moves to
        /// the next index with wrap and plays it; with 4 tracks and index 3 the next one is 0.
        /// </summary>
        public void PlayNextGameMusicIfCurrentIsFinished()
        {
            string currentMusicName = this.GetCurrentGameMusic();
            if (string.IsNullOrEmpty(currentMusicName))
            {
                return;
            }
            if (!Globals.PersistenceGlobals.IsMusicPlaying(false))
            {
                return;
            }
            if (this.IsPaused)
            {
                return;
            }


            // Logs details only when logging is on and IsMusicPlaying(true) disagrees with the
            // audio source's own isPlaying flag; it does not affect the decision below.
            if (this.xIsConsolLogOnActions &&
                (Globals.PersistenceGlobals.GetCurrentMusicAudio() != null) &&
                Globals.PersistenceGlobals.IsMusicPlaying(true) &&
                !Globals.PersistenceGlobals.GetCurrentMusicAudio().isPlaying)
            {
                string xL = "MUSIC: PlayNextGameMusicIfCurrentIsFinished(): Still playing the music:";
                xL += Globals.PersistenceGlobals.CurrentMusic;
                xL += ", audio playing:" + Globals.PersistenceGlobals.GetCurrentMusicAudio().isPlaying;
                xL += ", clip length:" + Globals.PersistenceGlobals.GetCurrentMusicAudio().clip.length;
                xL += ", play time:" + Globals.PersistenceGlobals.GetMusicPlayTime();
                xL += ", length:" + Globals.PersistenceGlobals.GetMusicPlayLength();
                Debug.Log(xL);
            }


            // Keep the current track while IsMusicPlaying(true) holds and the chosen name is the
            // one playing; a finished track or a different track playing falls through to advance
            // the index.
            if (Globals.PersistenceGlobals.IsMusicPlaying(true) &&
                (currentMusicName == Globals.PersistenceGlobals.CurrentMusic))
            {
                return;
            }
            
            this.mGameMusicIndex++;
            if (this.mGameMusicIndex >= this.GameMusics.Length)
            {
                this.mGameMusicIndex = 0;
            }

            if (this.xIsConsolLogOnActions)
            {
                Debug.Log("MUSIC: Current game music is finished, so play next:" + this.GameMusics[this.mGameMusicIndex] + ", current game music index:" + this.mGameMusicIndex);
            }
            this.PlayMusic(this.GetCurrentGameMusic());
        }

        #endregion

        #region Progress

        private void LoadAll()
        {
            this.OnSessionIsLoading();
        }

        /// <summary>
        /// The override runs before the forced prefs save, so values it stores in the prefs are
        /// written in the same save.
        /// </summary>
        private void SaveAll()
        {
            this.OnSessionIsSaving();
            Globals.Prefs.SaveForced();
        }

        private void LoadLevel()
        {
        }

        /// <summary>
        /// Caches the level index so SaveLevel can record it later, then loads the current level
        /// source.
        /// </summary>
        private void StartLevel()
        {
            this.mCurrentLevelIndex = PersistenceGlobals.CurrentLevelIndex;
            PersistenceGlobals.CurrentLevelSource.LoadComponent();
        }

        private void SaveLevel()
        {
            PersistenceGlobals.CurrentUserPrefs.LastPlayedLevelIndex = this.mCurrentLevelIndex;
        }

        #endregion

        #region Battery saving

        private void StartBatterySaving()
        {
            Globals.Current.GlobalCamera.StartBatterySaving();
        }

        private void StopBatterySaving()
        {
            Globals.Current.GlobalCamera.StopBatterySaving();
        }

        private void PauseBatterySaving()
        {
            Globals.Current.GlobalCamera.PauseBatterySaving();
        }

        private void UnpauseBatterySaving()
        {
            Globals.Current.GlobalCamera.UnpauseBatterySaving();
        }

        /// <summary>
        /// Public pass-through to the global camera's battery-saving control; the private helpers
        /// around it forward start, stop, pause, unpause and max-performance calls the same way.
        /// </summary>
        public void SuspendBatterySaving(float time = 0.0f)
        {
            Globals.Current.GlobalCamera.SuspendBatterySaving(time);
        }

        private void StartMaxPerformance()
        {
            Globals.Current.GlobalCamera.StartMaxPerformance();
        }

        private void StopMaxPerformance()
        {
            Globals.Current.GlobalCamera.StopMaxPerformance();
        }

        #endregion

        private void LoadSessions()
        {
        }

        /// <summary>
        /// Loads the child Session components and hands each to LoadSession, which clones sources
        /// and reparents the rest.
        /// </summary>
        private void StartSessions()
        {
            Session[] sessions = LoadableComponent.LoadChildren<Session>(this.gameObject);
            foreach (Session session in sessions)
            {
                this.LoadSession(session);
            }
        }

        /// <summary>
        /// Calls UpdateSession on each Session that Toolkit.GetDirectChildren returns for this
        /// object, once per frame from the update hook.
        /// </summary>
        private void UpdateSessions()
        {
            Session[] sessions = Toolkit.GetDirectChildren<Session>(this.gameObject, true, false);
            foreach (Session session in sessions)
            {
                session.UpdateSession();
            }
        }

        /// <summary>
        /// Makes a session live under this scene. A prefab or source is cloned under this
        /// transform, marked as a plain instance, switched to this scene and told its source, and
        /// the clone replaces the argument; otherwise the object itself is reparented. Either
        /// result is put in Loading state and returned; null gives null.
        /// </summary>
        private Session LoadSession(Session session)
        {
            if (session == null)
            {
                return null;
            }

            // The source object is activated before cloning, so the clone starts active as well.
            session.gameObject.SetActive(true);
            if (session.IsPrefabOrSource)
            {
                Session sessionInstance = Toolkit.InstantiateAndLoad<Session>(session, this.transform, true, false, null);
                sessionInstance.IsPrefabOrSource = false;
                sessionInstance.SwitchScene();
                sessionInstance.OnSessionIsInstantiatedFrom(session);
                session = sessionInstance;
            }
            else
            {
                session.transform.SetParent(this.transform);
                session.SwitchScene();
            }

            session.SetState(Session.States.Loading);
            return session;
        }

        /// <summary>
        /// Moves the session to Inactive before destroying it; null is ignored.
        /// </summary>
        private void DestroySession(Session session)
        {
            if (session == null)
            {
                return;
            }

            session.SetState(Session.States.Inactive);
            Toolkit.Destroy(session);
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Hook for subclasses: receives the action being processed and returns the next one;
        /// returning the argument ends the ProcessActions loop.
        /// </summary>
        protected virtual SessionScene.Actions OnSessionIsProcessingAction(SessionScene.Actions action)
        {
            return action;
        }

        protected virtual void OnSessionIsSaving()
        {
        }

        protected virtual void OnSessionIsLoading()
        {
        }

        /// <summary>
        /// Fades in, settles the current action, and starts a session only from Iddle or Loading;
        /// any other action is left running.
        /// </summary>
        public virtual void OnGameMenuIsEnabled()
        {
            this.Fader.IsFadedIn = true;
            this.ProcessActions();
            if (this.action != SessionScene.Actions.Iddle && this.action != SessionScene.Actions.Loading)
            {
                return;
            }
            this.ProcessActions(SessionScene.Actions.Start);
        }

        /// <summary>
        /// Fades out and, if a session was active (not Awake, Loading or Iddle), saves everything
        /// and drops to Iddle.
        /// </summary>
        public virtual void OnGameMenuIsDisabled()
        {
            this.Fader.IsFadedOut = true;
            this.ProcessActions();
            if (this.action == SessionScene.Actions.Awake || this.action == SessionScene.Actions.Loading)
            {
                return;
            }
            if (this.action == SessionScene.Actions.Iddle)
            {
                return;
            }
            this.SaveAll();
            this.ProcessActions(SessionScene.Actions.Iddle);
        }

        /// <summary>
        /// Same save-and-idle rule as the disabled callback, without fading; it returns true in
        /// every case, so the transition is never blocked.
        /// </summary>
        public virtual bool OnGameMenuWillBeTransitioningToOtherMenu()
        {
            this.ProcessActions();
            if (this.action == SessionScene.Actions.Iddle || this.action == SessionScene.Actions.Awake || this.action == SessionScene.Actions.Loading)
            {
                return true;
            }
            this.SaveAll();
            this.ProcessActions(SessionScene.Actions.Iddle);
            return true;
        }

        protected override void OnSceneIsBeginingOnStart()
        {
            base.OnSceneIsBeginingOnStart();
        }

        /// <summary>
        /// Sets up the loading state and runs the first Loading pass of the action machine.
        /// </summary>
        protected override void OnSceneIsLoadingOnStart()
        {
            base.OnSceneIsLoadingOnStart();
            this.LoadLevel();
            this.LoadSessions();
            this.LoadActions();
        }

        /// <summary>
        /// Level first, then sessions, then the Start action, so the override sees the level and
        /// sessions already loaded.
        /// </summary>
        protected override void OnSceneIsStarted()
        {
            base.OnSceneIsStarted();
            this.StartLevel();
            this.StartSessions();
            this.StartActions();
        }

        /// <summary>
        /// Without a menu the update always runs; with one, only while it is enabled.
        /// </summary>
        protected override void OnSceneIsUpdating()
        {
            base.OnSceneIsUpdating();
            if (this.Menu != null && !this.Menu.IsEnabled)
            {
                return;
            }
            this.UpdateActions();
            this.UpdateSessions();
        }


        #endregion

        #endregion

        #endregion
    }
}
