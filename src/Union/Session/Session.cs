/*
 * Runs a staged session life cycle (Initializing, Loading, Loaded, Starting, Started, then
 * Inactive or Active) and keeps every registry the stages fill. During Loading it builds a
 * shuffled level order, reads saved snapshots, registers source prefabs, prepares slices on a
 * spatial grid and loads predefined items. Items live in a name-keyed registry and are iterated
 * through LockItems/UnlockItems, which copy the registry into a reused array so callbacks may load
 * or remove items; removals asked for while locked are applied at the outermost unlock. Filters
 * are named groups with swap-removable item arrays and cached lists, and most query helpers append
 * into an optional output list and return it, using names to drop duplicates. Snapshot methods
 * write and read per-session and global data at persistence snapshot points, with an
 * all-or-nothing check across every session before anything is written.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Union.Common;
using Union.Visuals;

namespace Union.Session
{
    /// <summary>
    /// Central component of a session; derived sessions hook in through the protected virtual
    /// OnSession... methods, which SetState calls at fixed points of each stage, and through
    /// OnItemsAreLocked/OnItemsAreUnlocked and OnGettingNextPlace.
    /// </summary>
    public class Session : Item
    {
        #region States
        /// <summary>
        /// Declared in the order SetState allows them. IsLoaded and IsStarted compare with &gt;=,
        /// so Inactive and Active also count as loaded and started; reordering the members would
        /// change those properties.
        /// </summary>
        public enum States
        {
            Initializing,
            Loading,
            Loaded,
            Starting,
            Started,
            Inactive,
            Active
        }

        #endregion

        #region Main properties
        /// <summary>
        /// When empty, the Loading stage copies the GameObject name into it before snapshots are
        /// read, because the session's entry inside a snapshot point is looked up by this name.
        /// </summary>
        public string Name = null;
        public bool IsPrefabOrSource = false;
        /// <summary>
        /// Parent for instantiated prefab copies and for items that LoadItem moves; LoadItems sets
        /// it to the session's own GameObject when it is left null.
        /// </summary>
        public GameObject ItemsHolder = null;
        /// <summary>
        /// When true, LoadItem reparents into ItemsHolder even non-prefab items that already sit
        /// under this session; when false those items stay where they are.
        /// </summary>
        public bool AreAllItemsUnderItemsHolder = false;
        /// <summary>
        /// Root scanned during Loading for prefab/source items; StartItems deactivates it when the
        /// session starts so the sources themselves never show.
        /// </summary>
        public GameObject ItemsSources = null;
        /// <summary>
        /// Root for both the slices collected by LoadSlices (inactive ones included) and the
        /// predefined items loaded by LoadItemsPredefined.
        /// </summary>
        public GameObject ItemsAndSlices = null;
        /// <summary>
        /// Without it BuildLevels and LoadLevels return early and mLevelsInOrder stays null.
        /// </summary>
        public bool HasLevels = false;
        /// <summary>
        /// Picks a level order by its Name, or by its GameObject name when Name is empty; left
        /// empty, a random order is drawn from LevelOrderRandomList.
        /// </summary>
        public string LevelOrderName = null;
        /// <summary>
        /// Chunks whose non-empty Name differs from this are skipped during collection, along with
        /// everything nested in them; unnamed chunks are always kept.
        /// </summary>
        public string LevelChunkName = null;
        /// <summary>
        /// Level to start at once the order is built; when no level carries this name the start
        /// index is 0.
        /// </summary>
        public string LevelName = null;
        /// <summary>
        /// BuildLevels replaces each of these random lists that is still null with the scene's
        /// GeneralRandomList.
        /// </summary>
        public RandomList LevelOrderRandomList = null;
        public RandomList DealingRandomList = null;
        public RandomList VisualRandomList = null;
        /// <summary>
        /// Left false, OnSessionIsSkippingToMakeSnapshot returns true and the session takes no part
        /// in making snapshots.
        /// </summary>
        public bool IsSnapshotOnSession = false;
        /// <summary>
        /// Adds the item pass to snapshots: InspectSnapshot asks every item whether it is locked,
        /// and MakeSnapshot tells slices and willing items to write.
        /// </summary>
        public bool IsSnapshotOnItems = false;
        /// <summary>
        /// Changed only inside SetState, which enforces the allowed transitions.
        /// </summary>
        protected States mState = States.Initializing;
        /// <summary>
        /// Resolved lazily by the Frame property and cached after the first successful lookup.
        /// </summary>
        protected SessionFrame mFrame = null;
        /// <summary>
        /// Static log switch read by MakeSnapshotOnAllSessions; it also seeds each instance's
        /// xLogSnapshot.
        /// </summary>
        public static bool xLogSnapshotStatic = false;
        #endregion

        #region Snapshot
        /// <summary>
        /// Per-session data at the chosen snapshot point, found under this session's Name in the
        /// current user's level prefs; null until RefreshSnapshot finds one.
        /// </summary>
        private SnapshotSession mSnapshot = null;
        /// <summary>
        /// Global session data at the same snapshot point; it carries level states and the last and
        /// current level names.
        /// </summary>
        private SnapshotSession mGlobalSnapshot = null;
        /// <summary>
        /// Initialized from xLogSnapshotStatic when the object is constructed and independent of it
        /// afterwards; gates the logging in the instance snapshot methods.
        /// </summary>
        public bool xLogSnapshot = xLogSnapshotStatic;
        #endregion

        #region Items properties
        /// <summary>
        /// How CopyItems and CopySlices combine a source list with a target, matching by name:
        /// replace, union, difference or intersection.
        /// </summary>
        public enum CopyOperands
        {
            New,
            Add,
            Sub,
            Filter
        }

        /// <summary>
        /// How the Filter... helpers fill their output: New clears it first, Inclusive appends
        /// matches, Exclusive appends non-matches; in all three a name already in the output is not
        /// added again.
        /// </summary>
        public enum FilterOperands
        {
            New,
            Inclusive,
            Exclusive
        }

        /// <summary>
        /// Next index offered to a newly loaded item; starts at 1 and LoadItems resets it to 1.
        /// </summary>
        private int uniqueItemIndex = 1;
        /// <summary>
        /// Prefab/source items registered by LoadItemAsSourceOrPrefab, looked up by GetItemSource
        /// and by PrepareSlice when a slice needs its SourcePrefab.
        /// </summary>
        private MultiDictionary<string, SessionItem> sourceItemsByName = new MultiDictionary<string, SessionItem>();
        /// <summary>
        /// Registry of loaded items in play; LoadItem makes names unique before inserting, so each
        /// entry is one item.
        /// </summary>
        private Dictionary<string, SessionItem> itemsByName = new Dictionary<string, SessionItem>();
        /// <summary>
        /// Cached list of the registry's values; cleared whenever an item is loaded or removed and
        /// refilled lazily by GetItemsSnapshot.
        /// </summary>
        private List<SessionItem> itemsSnapshot = new List<SessionItem>();
        /// <summary>
        /// Reused array filled by LockItems; it grows but never shrinks, and only the first
        /// itemsIteratingLength slots hold current items.
        /// </summary>
        private SessionItem[] itemsIterating = new SessionItem[0];
        private int itemsIteratingLength = 0;
        /// <summary>
        /// Nesting depth of LockItems; only the outermost lock fills the array and only the
        /// outermost unlock applies deferred removals.
        /// </summary>
        private int itemsLockingCounter = 0;
        private List<string> itemNamesWhichAreAdded = new List<string>();
        /// <summary>
        /// Names of items whose removal RemoveItem postponed because the registry was locked;
        /// UnlockItems removes them.
        /// </summary>
        private List<string> itemNamesWhichAreRemoved = new List<string>();

        /// <summary>
        /// Every slice found under ItemsAndSlices during Loading, inactive ones included.
        /// </summary>
        private SessionItemSlice[] mSlices = new SessionItemSlice[0];
        /// <summary>
        /// World position of the grid's lower-left corner: the session position at load time minus
        /// half of SlicesMapSize.
        /// </summary>
        private Vector2 slicesMapOffset = Vector2.zero;
        /// <summary>
        /// Grid of cells, each listing the slices whose rectangle touches it, stored row by row
        /// (index = x + y * slicesMapWidth); null unless size and unit are both positive.
        /// </summary>
        private List<SessionItemSlice>[] slicesMap = null;
        private int slicesMapWidth = 0;
        private int slicesMapHeight = 0;
        /// <summary>
        /// World extent covered by the slice grid, centred on the session.
        /// </summary>
        public Vector2 SlicesMapSize = Vector2.zero;
        /// <summary>
        /// Requested cell size; LoadSlices overwrites it with the actual cell size after adding a
        /// spare cell per axis.
        /// </summary>
        public Vector2 SlicesMapUnit = Vector2.zero;
        /// <summary>
        /// Starts at 0; NewSliceID hands out the current value and then increments it.
        /// </summary>
        private int sliceUniqueIDCounter = 0;

        /// <summary>
        /// Keys are normalized names (trimmed and lowercased by FilterNameFix); filtersByID holds
        /// the same filters keyed by ID.
        /// </summary>
        private Dictionary<string, SessionFilter> filtersByName = new Dictionary<string, SessionFilter>();
        private Dictionary<int, SessionFilter> filtersByID = new Dictionary<int, SessionFilter>();
        /// <summary>
        /// Next automatic filter ID; automatic IDs start at uniqueFilterIDIndexFirst so they stay
        /// above the IDs callers may choose.
        /// </summary>
        private int uniqueFilterIDIndex = uniqueFilterIDIndexFirst;

        /// <summary>
        /// First ColliderInteractorHolder found under the session during Loading, unless already
        /// set.
        /// </summary>
        private ColliderInteractorHolder mInteractorsHolder = null;

        /// <summary>
        /// Cached by the SessionCamera property once a SessionCamera item is registered.
        /// </summary>
        private SessionCamera mCamera = null;
        #endregion

        #region Places
        public string FilterPlaceBegin = "PlaceBegin";
        /// <summary>
        /// Changed through SetPlaceInPlay; items loaded while it is set get
        /// OnSessionHasNewPlaceInThePlay right away.
        /// </summary>
        private SessionPlace mInPlayPlace = null;
        #endregion

        #region Levels
        /// <summary>
        /// Instantiated copy of the chosen level order, parented to the session.
        /// </summary>
        private SessionLevelOrder mLevelOrder = null;
        /// <summary>
        /// Final play order of instantiated levels; null when levels were not built and empty when
        /// the order produced none.
        /// </summary>
        private SessionLevel[] mLevelsInOrder = null;
        /// <summary>
        /// Only levels with non-empty names appear in the two name maps; with duplicate names the
        /// later level in the order wins.
        /// </summary>
        private Dictionary<string, SessionLevel> mLevelsByName = new Dictionary<string, SessionLevel>();
        private Dictionary<string, int> mLevelIndexByName = new Dictionary<string, int>();
        /// <summary>
        /// Name of the previous level; MakeSnapshotOnLevels saves it and LoadLevels restores it.
        /// </summary>
        private string mLastLevelName = null;
        /// <summary>
        /// Index in mLevelsInOrder of the first level whose order slot is at or past the level
        /// order's LoopingOrder, or -1 when there is none.
        /// </summary>
        private int loopIndexOfLevelsInOrder = -1;
        #endregion

        #region Object properties
        /// <summary>
        /// Read from PersistenceGlobals on each access; BuildLevels builds nothing while it is
        /// null.
        /// </summary>
        public SessionLevelSource LevelSource { get { return (SessionLevelSource)PersistenceGlobals.CurrentLevelSource; } }
        /// <summary>
        /// Names of filters looked up automatically; GetFilter normalizes them, so their case does
        /// not matter.
        /// </summary>
        public static string FilterAutoFrame = "Frame";
        public static string FilterAutoPlace = "Place";
        public static string FilterAutoBackground = "Background";
        public static string FilterExtCountingOnPlace = ".Counting";
        public States CurrentState { get { return mState; } }
        /// <summary>
        /// True for Loaded and every later state, since the comparison follows declaration order.
        /// </summary>
        public bool IsLoaded { get { return mState >= States.Loaded; } }
        public bool IsStarted { get { return mState >= States.Started; } }
        public bool IsActive { get { return mState == States.Active; } }
        /// <summary>
        /// Current level chosen by mLevelIndex; assigning a different level records the previous
        /// one as the last level.
        /// </summary>
        public SessionLevel Level
        {
            get
            {
                // An index of -1 or one past the end yields null instead of an exception.
                if (mLevelIndex < 0 || mLevelIndex >= mLevelsInOrder.Length || mLevelsInOrder.Length <= 0) {
                    return null;
                }

                return mLevelsInOrder[mLevelIndex];
            }

            set
            {
                // The old level is read before the index changes so the setter can tell whether
                // the level really changed.
                var oldLevel = Level;

                // A level that is not in the order maps to -1, which makes Level read back as
                // null.
                mLevelIndex = (value != null) ? GetLevelIndex(value) : -1;

                // Assigning the current level again leaves the last level untouched.
                if (oldLevel != Level) {
                    SetLastLevel(oldLevel);
                }
            }
        }
        /// <summary>
        /// Count of levels in the built order, the same value GetLevelNumberInOrder returns.
        /// </summary>
        public int LevelNumber { get { return mLevelsInOrder.Length; } }
        public SessionFrame Frame
        {
            get
            {
                if (mFrame == null) {
                    // First lookup: the first SessionFrame among the items of the Frame filter.
                    mFrame = GetFilterItem<SessionFrame>(GetFilter(FilterAutoFrame));
                    if (mFrame == null) {
                        // Fallback: the SessionFrame that LoadChild returns, registered through
                        // LoadItem so it joins the item registry and gets the current stage
                        // callbacks.
                        var item = LoadChild<SessionFrame>();
                        if (item != null) {
                            mFrame = LoadItem(item);
                        }
                    }
                    // Sessions that never declare a frame throw here, so callers only ask for it
                    // where one exists.
                    if (mFrame == null)
                        throw new UnityException("Frame is asked from session but not declared!");
                }

                return mFrame;
            }
        }
        public new SessionScene Scene { get { return (SessionScene)base.Scene; } }
        public SessionCamera SessionCamera
        {
            get
            {
                // Stays null, and is looked up again on every access, until a SessionCamera item
                // has been registered.
                if (mCamera == null) {
                    mCamera = GetItem<SessionCamera>();
                }

                return mCamera;
            }
        }
        public OrthoCamera MainCamera
        {
            get
            {
                // Without a SessionCamera the OrthoCamera on Camera.main is used.
                if (SessionCamera == null) {
                    return Camera.main.GetComponent<OrthoCamera>();
                }

                return SessionCamera.MainCamera;
            }
        }
        /// <summary>
        /// A new list on each access, holding the SessionPlace items of the Place filter.
        /// </summary>
        public List<SessionPlace> Places { get { return GetFilterItems<SessionPlace>(GetFilter(FilterAutoPlace)); } }
        public SessionPlace InPlayPlace { get { return mInPlayPlace; } }
        public ColliderInteractorHolder InteractorsHolder { get { return mInteractorsHolder; } }
        public SessionItemSlice[] Slices { get { return mSlices; } }
        /// <summary>
        /// The current place's own background filter wins over the default Background filter; null
        /// when there is no SessionCamera.
        /// </summary>
        public SessionBackground CurrentBackground
        {
            get
            {
                if (SessionCamera == null) {
                    return null;
                }

                if (SessionCamera.CurrentPlace != null && !string.IsNullOrEmpty(SessionCamera.CurrentPlace.FilterBackground)) {
                    return GetFilterItem<SessionBackground>(GetFilter(SessionCamera.CurrentPlace.FilterBackground));
                }

                if (!string.IsNullOrEmpty(FilterAutoBackground)) {
                    return GetFilterItem<SessionBackground>(GetFilter(FilterAutoBackground));
                }

                return null;
            }
        }
        public SnapshotSession Snapshot { get { return mSnapshot; } }
        public SnapshotSession GlobalSnapshot { get { return mGlobalSnapshot; } }
        /// <summary>
        /// Reading this property consumes an index: it returns the current value and then
        /// increments it.
        /// </summary>
        public int UniqueItemIndex { get { return uniqueItemIndex++; } }
        /// <summary>
        /// -1 means no current level.
        /// </summary>
        private int mLevelIndex = -1;
        #endregion

        #region Object methods
        /// <summary>
        /// Allowed steps are Initializing to Loading to Loaded to Starting to Started, after which
        /// Inactive and Active swap freely; any other request logs a warning and changes nothing,
        /// and asking for the current state is a silent no-op. Loading and Starting chain on by
        /// themselves: SetState(Loading) ends in Loaded, and SetState(Starting) passes Started and
        /// ends in Inactive, so SetState(Active) is the step that makes the session run.
        /// </summary>
        public void SetState(States newState)
        {
            if (newState == mState) {
                return;
            }

            switch (newState)
            {
                case States.Loading:
                    if (mState == States.Initializing) {
                        mState = newState ;
                    }
                    break;
                case States.Loaded:
                    if (mState == States.Loading) {
                        mState = newState ;
                    }
                    break;
                case States.Starting:
                    if (mState == States.Loaded) {
                        mState = newState ;
                    }
                    break;
                case States.Started:
                    if (mState == States.Starting) {
                        mState = newState ;
                    }
                    break;
                case States.Inactive:
                    if (mState == States.Started || mState == States.Active) {
                        mState = newState ;
                    }
                    break;
                case States.Active:
                    if (mState == States.Started || mState == States.Inactive) {
                        mState = newState ;
                    }
                    break;
            }

            // mState equals newState only when a case above accepted the step; Initializing is
            // never accepted as a target.
            if (mState != newState) {
                Debug.LogWarning("It tried to set a new state for session but it's not available at now:" + this + ", last state:"+ mState + ", new state:" + newState);
                return;
            }

            // Runs the work of the state just entered, once per accepted transition.
            switch (mState)
            {
                case States.Loading:
                    // The name must be in place before RefreshSnapshot, because snapshot entries
                    // are looked up by session name.
                    if (string.IsNullOrEmpty(this.Name)) {
                        Name = name;
                    }

                    // Levels are built before the snapshot is read and applied, so LoadLevels
                    // finds the level list when it restores saved level states and the current
                    // level.
                    BuildLevels();
                    RefreshSnapshot();

                    LoadLevels();
                    // Filters, slices, item bookkeeping and interaction are set up before the
                    // hook, which therefore runs before any source or predefined item is loaded.
                    LoadFilters();
                    LoadSlices();
                    LoadItems();
                    LoadInteraction();

                    OnSessionIsLoading();

                    // Sources come first because PrepareAllSlices resolves each slice's
                    // SourcePrefab from them; predefined items load last, once slices are
                    // prepared.
                    LoadItemsAsSourcesAsPrefab();
                    PrepareAllSlices();
                    LoadItemsPredefined();

                    // Recursive step: the Loading stage always ends in Loaded.
                    SetState(States.Loaded);

                    break;
                case States.Loaded:
                    // A loaded session is kept deactivated until Starting switches it on; items
                    // still get their loaded callback.
                    gameObject.SetActive(false);
                    SendLoadedToItems();
                    OnSessionIsLoadedAndPreparedItems();

                    break;
                case States.Starting:
                    // Filters, items, interaction and levels start before the hook runs.
                    gameObject.SetActive(true);

                    StartFilters();
                    StartItems();
                    StartInteraction();
                    StartLevels();

                    OnSessionIsStarting();

                    // If the hook already moved the state on, the chain is not run a second time.
                    if (mState == States.Starting) {
                        SetState(States.Started);
                    }
                    break;
                case States.Started:
                    // The session's hook runs before items hear that the session started.
                    OnSessionIsStarted();
                    SendStartedToItems();

                    if (mState == States.Started) {
                        // A started session falls straight to Inactive; it runs only after
                        // SetState(Active).
                        SetState(States.Inactive);
                    }
                    break;
                case States.Inactive:
                    // Deactivation comes first, then items and interaction are told, then the
                    // hook.
                    gameObject.SetActive(false);
                    SendInactiveToItems();
                    InactivateInteraction();

                    OnSessionIsInactive();
                    break;
                case States.Active:
                    // Activation comes first, so items receive their active callback while the
                    // GameObject is already active.
                    gameObject.SetActive(true);
                    SendActiveToItems();
                    ActivateInteraction();

                    OnSessionIsActive();
                    break;
            }
        }

        /// <summary>
        /// Does nothing unless the state is Active and the GameObject itself is active; updates
        /// items first, then interaction, then the hook.
        /// </summary>
        public void UpdateSession()
        {
            if (!IsActive || !gameObject.activeSelf) {
                return;
            }

            UpdateItems();
            UpdateInteraction();

            OnSessionIsUpdating();
        }
        #endregion

        #region Snapshot
        /// <summary>
        /// Clears both snapshots and tries the preferred point type first, then ExitPoint,
        /// CheckPoint and CustomPoint, keeping the first that holds this session's entry. A
        /// successful per-session lookup also sets the global snapshot at the same point.
        /// </summary>
        private void RefreshSnapshot()
        {
            mSnapshot = null;
            mGlobalSnapshot = null;

            SnapshotPoint.Types pointType = Globals.PersistenceGlobals.PreferredSnapshotPointType;
            if (mSnapshot == null) {
                RefreshSnapshot(pointType);
            }
            if (mSnapshot == null) {
                RefreshSnapshot(SnapshotPoint.Types.ExitPoint);
            }
            if (mSnapshot == null) {
                RefreshSnapshot(SnapshotPoint.Types.CheckPoint);
            }
            if (mSnapshot == null) {
                RefreshSnapshot(SnapshotPoint.Types.CustomPoint);
            }

            // Reached when no point type gave a per-session snapshot (or none gave a global one),
            // so the global snapshot gets its own search with the same fallback order.
            if (mGlobalSnapshot == null) {
                RefreshGlobalSnapshot(pointType);
            }
            if (mGlobalSnapshot == null) {
                RefreshGlobalSnapshot(SnapshotPoint.Types.ExitPoint);
            }
            if (mGlobalSnapshot == null) {
                RefreshGlobalSnapshot(SnapshotPoint.Types.CheckPoint);
            }
            if (mGlobalSnapshot == null) {
                RefreshGlobalSnapshot(SnapshotPoint.Types.CustomPoint);
            }
        }

        /// <summary>
        /// Without forcing, the current level prefs must already have a point of this type holding
        /// an entry under this session's Name. Forced calls skip both checks and take
        /// point.Session(Name) directly; MakeSnapshot and ClearSnapshot call Clear on mSnapshot
        /// right after a forced refresh. On success or when forced, the global snapshot is
        /// refreshed at the same point.
        /// </summary>
        private void RefreshSnapshot(SnapshotPoint.Types type, bool isForcedToMake = false)
        {
            if (xLogSnapshot) {
                Debug.Log("SNAPSHOT::RefreshSnapshot: " + type + ", forced to make:" + isForcedToMake);
            }

            // Every path through the body ends in return or break, so it runs once and serves as a
            // block that can be left early.
            while (true)
            {
                var levelPrefs = PersistenceGlobals.CurrentUserLevelPrefs;
                if (xLogSnapshot) {
                    Debug.Log("SNAPSHOT::RefreshSnapshot: Level of the snapshot:" + levelPrefs.Index + " / " + levelPrefs.Name);
                }

                if (!isForcedToMake && !levelPrefs.HasPoint(type))
                {
                    if (xLogSnapshot) {
                        Debug.Log("SNAPSHOT::RefreshSnapshot: Can't make snapshot because this point is not created in level prefs: " + type);
                    }

                    // Returning here also skips the global refresh below, leaving mGlobalSnapshot
                    // as it was.
                    return;
                }

                SnapshotPoint point = levelPrefs.Point(type);
                if (!isForcedToMake && !point.HasSession(Name))
                {
                    if (xLogSnapshot) {
                        Debug.Log("SNAPSHOT::RefreshSnapshot: Can't make snapshot because this point has no session is created in level prefs: " + type);
                    }
                    // Break leaves mSnapshot unchanged, so the global refresh below is skipped
                    // unless forced.
                    break;
                }

                mSnapshot = point.Session(Name);
                break;
            }

            // The global snapshot follows the per-session one only when an entry was found or the
            // call was forced.
            if (mSnapshot != null || isForcedToMake) {
                RefreshGlobalSnapshot(type, isForcedToMake);
            }
        }

        /// <summary>
        /// Replaces mGlobalSnapshot with the prefs' global session at this point type, passing the
        /// force flag through to GetGlobalSessionOfSnapshot.
        /// </summary>
        private void RefreshGlobalSnapshot(SnapshotPoint.Types type, bool isForcedToMake = false)
        {
            if (xLogSnapshot) {
                Debug.Log("SNAPSHOT::RefreshGlobalSnapshot: " + type + ", forced to make:" + isForcedToMake);
            }

            var levelPrefs = PersistenceGlobals.CurrentUserLevelPrefs;
            mGlobalSnapshot = levelPrefs.GetGlobalSessionOfSnapshot(type, isForcedToMake);
        }

        /// <summary>
        /// Two passes over the sessions: every session that is not skipped must first pass
        /// InspectSnapshot, otherwise false is returned before anything is written; only then is
        /// each one told to make its snapshot. Unity's FindObjectsOfType without arguments leaves
        /// out objects on inactive GameObjects, so deactivated sessions are not visited.
        /// </summary>
        public static bool MakeSnapshotOnAllSessions(SnapshotPoint.Types type)
        {
            if (xLogSnapshotStatic) {
                Debug.Log("SNAPSHOT::MakeSnapshotOnAllSessions: " + type);
            }

            var sessions = FindObjectsOfType<Session>();
            foreach (var session in sessions)
            {
                if (xLogSnapshotStatic) {
                    Debug.Log("SNAPSHOT::MakeSnapshotOnAllSessions: Inspect session to make snapshot:" + session.HierarchyPath);
                }

                if (session.OnSessionIsSkippingToMakeSnapshot())
                {
                    if (xLogSnapshotStatic) {
                        Debug.Log("SNAPSHOT::MakeSnapshotOnAllSessions: Session is skipped:" + session.HierarchyPath);
                    }
                    continue;
                }

                // A single session that cannot snapshot aborts the whole operation before any
                // session writes.
                if (!session.InspectSnapshot())
                {
                    if (xLogSnapshotStatic) {
                        Debug.Log("SNAPSHOT::MakeSnapshotOnAllSessions: Session is inspected but it can't make a snapshot:" + session.HierarchyPath);
                    }

                    return false;
                }
            }

            bool r = true;
            foreach (var session in sessions)
            {
                if (session.OnSessionIsSkippingToMakeSnapshot()) {
                    continue;
                }

                if (xLogSnapshotStatic) {
                    Debug.Log("SNAPSHOT::MakeSnapshotOnAllSessions: Make snapshot on session:" + session.HierarchyPath);
                }

                // &= keeps the loop going after a failure, so every session still makes its
                // attempt and the result is true only if all succeeded.
                r &= session.MakeSnapshot(type);
            }

            if (xLogSnapshotStatic) {
                Debug.Log("SNAPSHOT::MakeSnapshotOnAllSessions: Snapshot is ready:" + r);
            }
            return r;
        }

        /// <summary>
        /// Checks in order: the session is not skipped, the derived hook agrees (by default the
        /// session is loaded), and, when items take part, no item answers Locked.
        /// </summary>
        public bool InspectSnapshot()
        {
            if (xLogSnapshot) {
                Debug.Log("SNAPSHOT::InspectSnapshot: Inspect session:" + HierarchyPath);
            }

            if (OnSessionIsSkippingToMakeSnapshot())
            {
                if (xLogSnapshot) {
                    Debug.Log("SNAPSHOT::InspectSnapshot: Session is skipped:" + HierarchyPath);
                }

                return false;
            }

            if (!OnSessionIsInspectingToMakeSnapshot())
            {
                if (xLogSnapshot) {
                    Debug.Log("SNAPSHOT::InspectSnapshot: Session is inspected but can't make snapshot:" + HierarchyPath);
                }

                return false;
            }

            // The item pass runs only for sessions that snapshot their items.
            if (IsSnapshotOnItems)
            {
                if (!InspectToMakeSnapshotOnItems()) {
                    if (xLogSnapshot) {
                        Debug.Log("SNAPSHOT::InspectSnapshot: Items in session are inspected but can't make snapshot because them:" + HierarchyPath);
                    }
                    return false;
                }
            }

            if (xLogSnapshot) {
                Debug.Log("SNAPSHOT::InspectSnapshot: Can make snapshot on session:" + HierarchyPath);
            }
            return true;
        }

        /// <summary>
        /// Inspects again, then forces the snapshot at this point type and calls Clear on it before
        /// any writer runs; the hook (levels by default) writes next, followed by slices and
        /// willing items when IsSnapshotOnItems is set.
        /// </summary>
        public bool MakeSnapshot(SnapshotPoint.Types type)
        {
            if (xLogSnapshot) {
                Debug.Log("SNAPSHOT::MakeSnapshot: " + type + ", session:" + HierarchyPath);
            }

            if (!InspectSnapshot())
            {
                if (xLogSnapshot) {
                    Debug.Log("SNAPSHOT::MakeSnapshot: Session is inspected but can't make snapshot:" + HierarchyPath);
                }

                return false;
            }

            // The forced refresh also points mGlobalSnapshot at this point type, which
            // MakeSnapshotOnLevels writes into.
            RefreshSnapshot(type, true);
            mSnapshot.Clear();

            if (xLogSnapshot) {
                Debug.Log("SNAPSHOT::MakeSnapshot: Make snapshot on implementations of the session:" + HierarchyPath);
            }
            OnSessionIsMakingSnapshot();

            if (IsSnapshotOnItems) {
                SendMakingSnapshotToItemsAndSlices();
            }

            return true;
        }

        /// <summary>
        /// Forces the snapshot at this point type and clears it, with no inspection and no writing
        /// afterwards.
        /// </summary>
        public void ClearSnapshot(SnapshotPoint.Types type)
        {
            if (xLogSnapshot) {
                Debug.Log("SNAPSHOT::ClearSnapshot: " + type + ", session:" + HierarchyPath);
            }

            RefreshSnapshot(type, true);
            mSnapshot.Clear();
        }
        #endregion

        #region Life cycle
        public virtual void OnSessionIsInstantiatedFrom(Session sourceSession)
        {
        }

        protected virtual void OnSessionIsLoading()
        {
        }

        protected virtual void OnSessionIsLoadedAndPreparedItems()
        {
        }

        protected virtual void OnSessionIsStarting()
        {
        }

        protected virtual void OnSessionIsStarted()
        {
        }

        protected virtual void OnSessionIsInactive()
        {
        }

        protected virtual void OnSessionIsActive()
        {
        }

        protected virtual void OnSessionIsUpdating()
        {
        }

        /// <summary>
        /// Only this default forwards the new place to items, so overrides that skip the base leave
        /// items uninformed.
        /// </summary>
        protected virtual void OnSessionHasNewPlaceInThePlay()
        {
            SendNewPlaceInThePlayToItems();
        }

        protected virtual bool OnSessionIsSkippingToMakeSnapshot()
        {
            // Default: the session is skipped unless IsSnapshotOnSession is set.
            return !IsSnapshotOnSession;
        }

        protected virtual bool OnSessionIsInspectingToMakeSnapshot()
        {
            // Default: only a loaded session may make a snapshot.
            return IsLoaded;
        }

        protected virtual void OnSessionIsMakingSnapshot()
        {
            // Default: writes level states and the last and current level names into the global
            // snapshot.
            MakeSnapshotOnLevels();
        }

        #endregion

        #region Items
        /// <summary>
        /// Runs during Loading before any source or predefined item is loaded, resetting the unique
        /// index to 1, the lock depth to 0 and the cached item list.
        /// </summary>
        private void LoadItems()
        {
            if (ItemsHolder == null) {
                // LoadItem parents instantiated copies here, so a session without a holder uses
                // its own GameObject.
                ItemsHolder = gameObject;
            }

            uniqueItemIndex = 1;
            itemsLockingCounter = 0;
            itemsSnapshot.Clear();
        }

        /// <summary>
        /// Hides the sources root once the session starts; the registered sources stay usable as
        /// prefabs.
        /// </summary>
        private void StartItems()
        {
            if (ItemsSources != null) {
                ItemsSources.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Each Send... method iterates under LockItems so a callback may load or remove items: a
        /// removal is deferred until UnlockItems and a newly loaded item is not in the current
        /// array. The null check also catches items whose Unity object was destroyed, since Unity
        /// overloads == for destroyed objects.
        /// </summary>
        private void SendLoadedToItems()
        {
            LockItems();
            for (int i = 0; i < itemsIteratingLength; i++) {
                var item = itemsIterating[i];
                if (item == null) {
                    continue;
                }

                item.OnSessionIsLoaded ();
            }
            UnlockItems();
        }

        /// <summary>
        /// Same locked iteration as SendLoadedToItems, delivering the started callback.
        /// </summary>
        private void SendStartedToItems()
        {
            LockItems();
            for (int i = 0; i < itemsIteratingLength; i++) {
                var item = itemsIterating[i];
                if (item == null) {
                    continue;
                }

                item.OnSessionIsStarted();
            }
            UnlockItems();
        }

        /// <summary>
        /// Same locked iteration, delivering the inactive callback after the GameObject has been
        /// deactivated.
        /// </summary>
        private void SendInactiveToItems()
        {
            LockItems();
            for (int i = 0; i < itemsIteratingLength; i++) {
                var item = itemsIterating[i];
                if (item == null) {
                    continue;
                }

                item.OnSessionIsInactive();
            }
            UnlockItems();
        }

        /// <summary>
        /// Same locked iteration, delivering the active callback after the GameObject has been
        /// activated.
        /// </summary>
        private void SendActiveToItems()
        {
            LockItems();
            for (int i = 0; i < itemsIteratingLength; i++) {
                var item = itemsIterating[i];
                if (item == null) {
                    continue;
                }

                item.OnSessionIsActive ();
            }
            UnlockItems();
        }

        /// <summary>
        /// Same locked iteration; reached through the OnSessionHasNewPlaceInThePlay hook when the
        /// place in play changes.
        /// </summary>
        private void SendNewPlaceInThePlayToItems()
        {
            LockItems();
            for (int i = 0; i < itemsIteratingLength; i++) {
                var item = itemsIterating[i];
                if (item == null) {
                    continue;
                }

                item.OnSessionHasNewPlaceInThePlay ();
            }
            UnlockItems();
        }

        /// <summary>
        /// Returns false as soon as one item answers Locked and true otherwise; items answering
        /// MakeIt or anything else do not change the result, and existingItemThatMakeSnapshot only
        /// decides which item is logged as the first willing one.
        /// </summary>
        private bool InspectToMakeSnapshotOnItems()
        {
            if (xLogSnapshot) {
                Debug.Log("SNAPSHOT::InspectToMakeSnapshotOnItems: Inspect snapshot on items of the session:" + HierarchyPath);
            }

            bool r = true;
            bool existingItemThatMakeSnapshot = false;

            LockItems();

            for (int i = 0; i < itemsIteratingLength; i++)
            {
                var item = itemsIterating[i];
                if (item == null) {
                    continue;
                }

                var inspectionResult = item.OnSessionIsInspectingToMakeSnapshot();
                if (inspectionResult == SessionItem.InspectingToMakeSnapshotResults.MakeIt)
                {
                    if (xLogSnapshot && !existingItemThatMakeSnapshot)
                    {
                        Debug.Log("SNAPSHOT::InspectToMakeSnapshotOnItems: First item found which make snapshot:" + item.HierarchyPath);
                    }

                    existingItemThatMakeSnapshot = true;
                }
                else if (inspectionResult == SessionItem.InspectingToMakeSnapshotResults.Locked)
                {
                    if (xLogSnapshot)
                    {
                        Debug.Log("SNAPSHOT::InspectToMakeSnapshotOnItems: This items is locked to make make snapshot:" + item.HierarchyPath);
                    }

                    r = false;
                    // Breaking out still reaches UnlockItems below, so the lock depth stays
                    // balanced.
                    break;
                }
            }

            UnlockItems();

            return r;
        }

        /// <summary>
        /// Slices are all told to write first, without any inspection; items are then asked again
        /// one by one and only those answering MakeIt write.
        /// </summary>
        private void SendMakingSnapshotToItemsAndSlices()
        {
            if (xLogSnapshot) {
                Debug.Log("SNAPSHOT::SendMakingSnapshotToItemsAndSlices: session:" + HierarchyPath);
            }

            if (mSlices != null)
            {
                if (xLogSnapshot) {
                    Debug.Log("SNAPSHOT::SendMakingSnapshotToItemsAndSlices: Make it on slices:" + mSlices.Length);
                }

                for (int i = 0; i < mSlices.Length; i++)
                {
                    if (xLogSnapshot) {
                        Debug.Log("SNAPSHOT::SendMakingSnapshotToItemsAndSlices: Make it on slice:" + mSlices[i].name);
                    }

                    mSlices[i].OnSessionItemSliceIsMakingSnapshot();
                }
            }

            LockItems();

            if (xLogSnapshot) {
                Debug.Log("SNAPSHOT::SendMakingSnapshotToItemsAndSlices: Make it on items:" + itemsIteratingLength);
            }
            for (int i = 0; i < itemsIteratingLength; i++)
            {
                var item = itemsIterating[i];
                if (item == null) {
                    continue;
                }

                var inspectionResult = item.OnSessionIsInspectingToMakeSnapshot();
                // Items whose answer is anything other than MakeIt are passed over without
                // writing.
                if (inspectionResult != SessionItem.InspectingToMakeSnapshotResults.MakeIt)
                {
                    if (xLogSnapshot) {
                        Debug.Log("SNAPSHOT::SendMakingSnapshotToItemsAndSlices: Skip it on item because:" + inspectionResult + ", item:" + item.HierarchyPath);
                    }

                    continue;
                }

                if (xLogSnapshot) {
                    Debug.Log("SNAPSHOT::SendMakingSnapshotToItemsAndSlices: Make it on item:" + item.HierarchyPath);
                }

                item.OnSessionIsMakingSnapshot();
            }

            UnlockItems();
        }

        /// <summary>
        /// Only items with IsUpdatingInSession set receive OnSessionIsUpdating; when
        /// OnSessionIsGettingNextUpdating then returns false the flag is cleared, and the item gets
        /// no further updates until something sets it again.
        /// </summary>
        private void UpdateItems()
        {
            LockItems();

            for (int i = 0; i < itemsIteratingLength; i++) {
                var item = itemsIterating[i];
                if (item == null) {
                    continue;
                }

                if (item.IsUpdatingInSession)
                {
                    item.OnSessionIsUpdating();

                    if (!item.OnSessionIsGettingNextUpdating()) {
                        item.IsUpdatingInSession = false;
                    }
                }
            }

            UnlockItems();
        }

        /// <summary>
        /// True while some method is iterating items; RemoveItem defers non-source removals during
        /// this time.
        /// </summary>
        public bool AreItemsLocked { get { return itemsLockingCounter > 0; } }

        /// <summary>
        /// The outermost call copies itemsByName into itemsIterating, growing the array when
        /// needed; nested calls only raise the counter and share the same copy.
        /// </summary>
        private void LockItems()
        {
            itemsLockingCounter++;
            if (itemsLockingCounter > 1) {
                return;
            }

            itemsIteratingLength = itemsByName.Count;
            if (itemsIteratingLength > itemsIterating.Length) {
                // Growth adds 10 and then 10 percent: for 50 items the array becomes
                // (50+10)*110/100 = 66 slots.
                itemsIterating = new SessionItem[(itemsIteratingLength+10) * 110/100];
            }

            int i = 0;
            // Dictionary enumeration order decides the order in which every Send... loop visits
            // items.
            foreach (var e in itemsByName) {
                itemsIterating[i++] = e.Value;
            }

            // Called once per outermost lock, after the array is filled.
            OnItemsAreLocked();
        }

        /// <summary>
        /// Nested unlocks only decrement. The outermost one clears the used slots so the array
        /// keeps no references, then applies deferred removals; by then the counter is 0, so
        /// RemoveItem acts at once instead of deferring again.
        /// </summary>
        private void UnlockItems()
        {
            if (itemsLockingCounter > 1) {
                itemsLockingCounter--;
                return;
            }
            itemsLockingCounter--;

            for (int i = 0; i < itemsIteratingLength; i++) {
                itemsIterating [i] = null;
            }
            itemsIteratingLength = 0;

            var toAdd = itemNamesWhichAreAdded.ToArray();
            itemNamesWhichAreAdded.Clear();

            // The removal list is copied and emptied before use, so removals requested by
            // callbacks during this pass go into a fresh list.
            var toRemove = itemNamesWhichAreRemoved.ToArray();
            itemNamesWhichAreRemoved.Clear();

            if (toRemove.Length > 0)
            {
                foreach (var name in toRemove) {
                    SessionItem item;
                    // A name may already be gone, for example when it was queued twice or removed
                    // as a child of an earlier entry; missing names are skipped.
                    if (!itemsByName.TryGetValue(name, out item)) {
                        continue;
                    }

                    RemoveItem(item);
                }

                // The cached item list is invalidated after removals.
                itemsSnapshot.Clear();
            }

            // Called once per outermost unlock, after deferred removals.
            OnItemsAreUnlocked();
        }

        protected virtual void OnItemsAreLocked()
        {
        }

        protected virtual void OnItemsAreUnlocked()
        {
        }

        /// <summary>
        /// Registers the given item and every prefab/source SessionItem that LoadChildren returns
        /// for it, by name in sourceItemsByName, sends each the source-loading callback and
        /// deactivates it. Items already loaded as sources are skipped. Under a source container
        /// every child must be a source too, otherwise this throws; the child != item test covers
        /// the list holding the container itself.
        /// </summary>
        public void LoadItemAsSourceOrPrefab(SessionItem item)
        {
            if (item == null)
                return;

            var iasp = item.LoadChildren<SessionItem>();
            foreach (var child in iasp)
            {
                if (child.IsLoadedAsSourceOrPrefab)
                    continue;

                if (!child.IsPrefabOrSource)
                {
                    if (child != item && item.IsPrefabOrSource) {
                        throw new UnityException("Under a prefab or source item, the item must be that too:" + child + ", container item:" + item);
                    }

                    continue;
                }

                // The name defaults to the GameObject name and is the key that slices use in
                // PrepareSlice.
                if (string.IsNullOrEmpty(child.Name))
                    child.Name = child.gameObject.name;

                sourceItemsByName[child.Name] = child;
                child.OnSessionItemIsLoadingAsSourceOrPrefab (this);
                // The registered source is deactivated; LoadItem puts instantiated copies into
                // play instead.
                child.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Without a name returns the first registered source, or null when there is none; with a
        /// name returns that source or null.
        /// </summary>
        public SessionItem GetItemSource(string name = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                var items = GetItemSources();
                if (items.Count > 0)
                    return items[0];

                return null;
            }

            SessionItem item = null;
            if (sourceItemsByName.TryGetValue(name, out item))
                return item;

            return null;
        }

        /// <summary>
        /// Same as the non-generic version; a named source of another type gives null rather than
        /// an exception.
        /// </summary>
        public T GetItemSource<T>(string name = null) where T : SessionItem
        {
            if (string.IsNullOrEmpty(name))
            {
                var items = GetItemSources<T>();
                if (items.Count > 0)
                    return items[0];

                return null;
            }

            SessionItem item = null;
            if (sourceItemsByName.TryGetValue(name, out item))
            {
                if (!(item is T))
                    return null;

                return (T)item;
            }

            return null;
        }

        /// <summary>
        /// Appends every registered source to the given list, or to a new one, keeping the list's
        /// existing entries.
        /// </summary>
        public List<SessionItem> GetItemSources(List<SessionItem> sourceItems = null)
        {
            if (sourceItems == null)
                sourceItems = new List<SessionItem>();

            if (sourceItemsByName.Count <= 0)
                return sourceItems;

            foreach (var item in sourceItemsByName.Values)
                sourceItems.Add(item);

            return sourceItems;
        }

        /// <summary>
        /// Appends only sources of type T.
        /// </summary>
        public List<T> GetItemSources<T>(List<T> sourceItems = null) where T : SessionItem
        {
            if (sourceItems == null)
                sourceItems = new List<T>();

            if (sourceItemsByName.Count <= 0)
                return sourceItems;

            foreach (var item in sourceItemsByName.Values)
            {
                if (!(item is T))
                    continue;

                sourceItems.Add((T)item);
            }

            return sourceItems;
        }

        /// <summary>
        /// Loads one item from a slice under ItemsHolder, keeping world position; the slice
        /// supplies the prefab.
        /// </summary>
        public T LoadItem<T>(SessionItemSlice slice) where T : SessionItem
        {
            return LoadItem<T>(slice, null, true);
        }

        public T LoadItem<T>(SessionItemSlice slice, Transform parentT, bool isKeepingWorldPos = false) where T : SessionItem
        {
            return LoadItem<T>(null, parentT, isKeepingWorldPos, slice);
        }

        /// <summary>
        /// itemNumber -1 asks for as many items as the slice allows.
        /// </summary>
        public List<T> LoadItems<T>(SessionItemSlice slice, int itemNumber = -1) where T : SessionItem
        {
            return LoadItems<T>(slice, null, true, itemNumber);
        }

        /// <summary>
        /// Count rules: when slice.ItemsLeft is 0 or more the request is capped to it and -1 means
        /// all that are left; when ItemsLeft is negative, -1 becomes 1. E.g. ItemsLeft 3 with
        /// itemsNumber 5 loads 3, and ItemsLeft -1 with itemsNumber -1 loads 1. Loading stops at
        /// the first null result, and items are appended to the given list.
        /// </summary>
        public List<T> LoadItems<T>(SessionItemSlice slice, Transform parentT, bool isKeepingWorldPos = false, int itemsNumber = -1, List<T> items = null) where T : SessionItem
        {
            if (items == null) {
                items = new List<T>();
            }

            if (slice == null) {
                return items;
            }

            int itemCanBeLoaded = slice.ItemsLeft;
            if (itemCanBeLoaded >= 0) {
                if (itemsNumber < 0 || itemsNumber > itemCanBeLoaded) {
                    itemsNumber = itemCanBeLoaded;
                }
            }else if (itemsNumber < 0) {
                itemsNumber = 1;
            }

            for (int i = 0; i < itemsNumber; i++)
            {
                var item = LoadItem<T> (slice, parentT, isKeepingWorldPos);
                if (item == null) {
                    break;
                }

                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Loads an existing or prefab item, keeping its world position.
        /// </summary>
        public T LoadItem<T>(T item) where T : SessionItem
        {
            return LoadItem<T>(item, null, true);
        }

        /// <summary>
        /// Loads an existing or prefab item, keeping local position and rotation unless told
        /// otherwise.
        /// </summary>
        public T LoadItem<T>(T item, Transform parentT = null, bool isKeepingWorldPos = false) where T : SessionItem
        {
            return LoadItem<T>(item, parentT, isKeepingWorldPos, null);
        }

        /// <summary>
        /// Central loader. It resolves the source (the item itself or a prepared slice's prefab),
        /// instantiates it when it is a prefab or source, reparents it with the chosen space kept,
        /// then registers every not-yet-loaded SessionItem in the result under a unique name and
        /// replays the stage callbacks the session has already passed, so a late item catches up
        /// with the session. Returns the loaded root, or null when no item could be made.
        /// </summary>
        private T LoadItem<T>(T item, Transform parentT = null, bool isKeepingWorldPos = false, SessionItemSlice slice = null) where T : SessionItem
        {
            if (item == null && slice == null) {
                return null;
            }

            if (slice != null)
            {
                // Slices are prepared on demand, so a slice that found no source prefab during
                // Loading gets another try here.
                PrepareSlice(slice);

                if (!slice.IsPrepared) {
                    return null;
                }

                // A prepared slice may still refuse to create an item, and then nothing is loaded.
                if (!slice.IsCreatingItem) {
                    return null;
                }

                if (item == null) {
                    if (slice.SourcePrefab == null) {
                        return null;
                    }

                    // A slice whose prefab is not a T is a setup error and throws rather than
                    // returning null.
                    if (!(slice.SourcePrefab is T)) {
                        throw new UnityException("Invalid item type was set for slice:" + slice);
                    }

                    item = (T)slice.SourcePrefab;
                }
            }

            // A prefab or source is never put into play itself: it is registered as a source and a
            // copy is instantiated under parentT, which defaults to ItemsHolder.
            if (item.IsPrefabOrSource)
            {
                if (parentT == null) {
                    parentT = ItemsHolder.transform;
                }

                LoadItemAsSourceOrPrefab(item);

                // The copy gets the source's GameObject name back; this becomes its default item
                // name below.
                var itemName = item.gameObject.name;
                item = Toolkit.InstantiateAndLoad<T>(item, parentT, isKeepingWorldPos);
                item.gameObject.name = itemName;
            }
            else if (parentT == null)
            {
                // Items already under this session stay where they are unless
                // AreAllItemsUnderItemsHolder is set; items whose GetAnyParent<Session>() is
                // another session or none are moved to ItemsHolder.
                if (item.GetAnyParent<Session>() != this || AreAllItemsUnderItemsHolder) {
                    parentT = ItemsHolder.transform;
                }
            }

            // Position and rotation are captured before reparenting and written back after it, in
            // world or local space as isKeepingWorldPos says; local scale is always restored.
            Vector3 posViable;
            Quaternion rotViable;

            if (isKeepingWorldPos)
            {
                posViable = item.transform.position;
                rotViable = item.transform.rotation;
            }
            else
            {
                posViable = item.transform.localPosition;
                rotViable = item.transform.localRotation;
            }

            var scaleViable = item.transform.localScale;

            // SetParent with one argument keeps the world transform; the restore below then
            // decides which space is kept.
            if (parentT != null && parentT != item.transform.parent) {
                item.transform.SetParent(parentT);
            }

            if (isKeepingWorldPos)
            {
                item.transform.position = posViable;
                item.transform.rotation = rotViable;
            }
            else
            {
                item.transform.localPosition = posViable;
                item.transform.localRotation = rotViable;
            }

            item.transform.localScale = scaleViable;

            itemsSnapshot.Clear();

            // The hierarchy's SessionItems minus those already loaded, so loading a partly
            // registered tree only handles the new parts; the root can be among them, which the
            // item != child test below relies on.
            var items = item.LoadChildrenList<SessionItem>();
            // Walks backwards so RemoveAt does not shift entries not yet visited.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var child = items[i];
                if (child.IsLoaded) {
                    items.RemoveAt(i);
                }
            }

            for (int i = 0; i < items.Count; i++)
            {
                var child = items[i];
                // Items in play are never sources, even when copied from one.
                child.IsPrefabOrSource = false;

                // The child may keep an index it already has; the counter advances only when the
                // child took the offered value.
                child.OnSessionItemHasUniqueIndex(uniqueItemIndex);
                if (uniqueItemIndex == child.UniqueIndex) {
                    uniqueItemIndex++;
                }

                if (string.IsNullOrEmpty(child.Name)) {
                    child.Name = child.gameObject.name;
                }

                // Slice-made items get "-s-" plus the slice's GameObject name, e.g. "Coin" from
                // slice "Row1" becomes "Coin-s-Row1".
                if (slice != null) {
                    child.Name += "-s-" + slice.name;
                }

                // On a name clash the unique index is appended: a second "Coin-s-Row1" with index
                // 7 becomes "Coin-s-Row1-7".
                if (itemsByName.ContainsKey(child.Name)) {
                    child.Name += "-" + child.UniqueIndex;
                }
                // The GameObject is renamed to match its registry key.
                child.gameObject.name = child.Name;

                child.gameObject.SetActive(true);
                itemsByName[child.Name] = child;
                // An item added while another method is iterating is not in that method's array;
                // its name is recorded here.
                if (itemsLockingCounter > 0) {
                    itemNamesWhichAreAdded.Add(child.Name);
                }

                // Content is attached once: a source content gets its own instance under the
                // child, any other content is attached as it is.
                if (child.SourceContent != null && child.Content == null)
                {
                    if (child.SourceContent.IsPrefabOrSource) 
                    {
                        var content = Toolkit.InstantiateAndLoad<SessionItemContent>(child.SourceContent, child.transform);
                        content.IsPrefabOrSource = false;

                        child.OnSessionItemHasLoadedContent(content);
                    }
                    else
                        child.OnSessionItemHasLoadedContent(child.SourceContent);
                }

                // Components are loaded before the loading callback, so the item's components
                // exist when it hears about the session.
                child.LoadAllComponents();

                // A slice-made root receives its loading callback with the slice below instead of
                // the session; every other child receives the session.
                if (slice == null || item != child) {
                    child.OnSessionItemIsLoading(this);
                }
            }

            if (slice != null) {
                item.OnSessionItemIsLoading(slice);
            }

            // The slice hears about its created item only after the item has loaded.
            if (slice != null) {
                slice.OnSessionItemIsCreated(item);
            }

            // Replays past stages in the order SetState sends them: loaded, started, then active
            // or inactive, then the current place. Before Loaded only the inactive call is made,
            // since IsActive is false.
            if (IsLoaded)
            {
                for (int i = 0; i < items.Count; i++) {
                    var child = items[i];
                    child.OnSessionIsLoaded();
                }
            }

            if (IsStarted)
            {
                for (int i = 0; i < items.Count; i++) {
                    var child = items[i];
                    child.OnSessionIsStarted();
                }
            }

            for (int i = 0; i < items.Count; i++) {
                var child = items[i];
                if (IsActive) {
                    child.OnSessionIsActive();
                }else {
                    child.OnSessionIsInactive ();
                }
            }

            if (InPlayPlace != null)
            {
                for (int i = 0; i < items.Count; i++) {
                    var child = items[i];
                    child.OnSessionHasNewPlaceInThePlay();
                }
            }

            // The slice object is hidden once it has produced its item.
            if (slice != null) {
                slice.gameObject.SetActive(false);
            }

            return item;
        }

        /// <summary>
        /// While items are locked, a non-source item is only queued by name and removed in
        /// UnlockItems. Otherwise every SessionItem in its hierarchy is unregistered: sources leave
        /// sourceItemsByName, and registered items are deactivated if active, detached from their
        /// filters, dropped from the registry and reported to their slice and to themselves.
        /// Children found in neither registry are skipped, and the root object is destroyed at the
        /// end.
        /// </summary>
        public void RemoveItem(SessionItem item)
        {
            if (item == null) {
                return;
            }

            // Sources are handled at once, since they are tracked in sourceItemsByName rather than
            // in the array being iterated.
            if (itemsLockingCounter > 0 && !item.IsPrefabOrSource) {
                itemNamesWhichAreRemoved.Add(item.Name);
                return;
            }

            var items = item.LoadChildrenList<SessionItem>();
            for (int i = 0; i < items.Count; i++)
            {
                var child = items[i];
                if (child.IsPrefabOrSource) {
                    if (!sourceItemsByName.ContainsKey(child.Name)) {
                        continue;
                    }

                    // The key and the item are both passed to remove this exact source from the
                    // multi-dictionary.
                    sourceItemsByName.Remove(child.Name, child);
                    continue;
                }

                if (!itemsByName.ContainsKey(child.Name)) {
                    continue;
                }

                // The inactive callback comes first, while the item is still registered with its
                // filters.
                if (child.IsActiveInSession) {
                    child.OnSessionIsInactive ();
                }

                child.RemoveFilters();
                itemsByName.Remove(child.Name);

                itemsSnapshot.Clear();

                if (child.Slice != null) {
                    child.Slice.OnSessionItemIsRemoved(child);
                }
                child.OnSessionItemIsRemoved();
            }

            // Toolkit.Destroy runs on the root even when none of its children were registered.
            Toolkit.Destroy(item);
        }

        /// <summary>
        /// Returns the live registry itself, not a copy.
        /// </summary>
        public Dictionary<string, SessionItem> GetItemsByName()
        {
            return itemsByName;
        }

        /// <summary>
        /// Null for an empty or unknown name.
        /// </summary>
        public SessionItem GetItem(string name)
        {
            if (string.IsNullOrEmpty(name)) {
                return null;
            }

            SessionItem item = null;
            if (!itemsByName.TryGetValue(name, out item)) {
                return null;
            }

            return item;
        }

        /// <summary>
        /// Null also when the named item is not of type T.
        /// </summary>
        public T GetItem<T>(string name) where T : SessionItem
        {
            if (string.IsNullOrEmpty(name)) {
                return null;
            }

            SessionItem item = null;
            if (!itemsByName.TryGetValue(name, out item))
            {
                return null;
            }

            if (!(item is T)) {
                return null;
            }

            return (T)item;
        }

        /// <summary>
        /// Fills the given dictionary (or a new one) by item name; the first item with a name wins
        /// and later duplicates are dropped.
        /// </summary>
        public Dictionary<string, SessionItem> GetItemsByName (List<SessionItem> items, Dictionary<string, SessionItem> itemsByName = null)
        {
            if (itemsByName == null) {
                itemsByName = new Dictionary<string, SessionItem>();
            }

            if (items == null) {
                return itemsByName;
            }

            foreach (var item in items) {
                if (itemsByName.ContainsKey (item.Name)) {
                    continue;
                }

                itemsByName [item.Name] = item;
            }

            return itemsByName;
        }

        /// <summary>
        /// Same as the non-generic version, keyed by item name with the first duplicate kept.
        /// </summary>
        public Dictionary<string, T> GetItemsByName<T> (List<T> items, Dictionary<string, T> itemsByName = null) where T:SessionItem
        {
            if (itemsByName == null) {
                itemsByName = new Dictionary<string, T>();
            }

            if (items == null) {
                return itemsByName;
            }

            foreach (SessionItem item in items) {
                if (itemsByName.ContainsKey (item.Name)) {
                    continue;
                }

                itemsByName [item.Name] = (T)item;
            }

            return itemsByName;
        }

        /// <summary>
        /// Returns the shared cached list, rebuilt only when empty. The same List object is
        /// refilled, so a reference a caller keeps is emptied whenever an item is loaded or
        /// removed.
        /// </summary>
        public List<SessionItem> GetItemsSnapshot () {
            if (itemsSnapshot.Count <= 0 && itemsByName.Count > 0)
                itemsSnapshot = GetItems (itemsByName, itemsSnapshot);

            return itemsSnapshot;
        }

        /// <summary>
        /// Copies the cached list into the given or a new list, so the result does not change with
        /// later registry changes.
        /// </summary>
        public List<SessionItem> GetItems (List<SessionItem> items = null) {
            if (items == null) {
                items = new List<SessionItem>();
            }

            var itemsSnapshot = GetItemsSnapshot ();
            foreach (var item in itemsSnapshot) {
                items.Add (item);
            }

            return items;
        }

        public List<T> GetItems<T>(List<T> items = null) where T : SessionItem
        {
            if (items == null) {
                items = new List<T>();
            }

            // Filters the cached list by type into the given or a new list.
            var itemsSnapshot = GetItemsSnapshot ();
            foreach (var item in itemsSnapshot) {
                if (!(item is T)) {
                    continue;
                }

                items.Add((T)item);
            }

            return items;
        }

        /// <summary>
        /// First item of type T in dictionary order; when several match, that order decides which
        /// one is found.
        /// </summary>
        public T GetItem<T>() where T : SessionItem
        {
            var items = GetItemsSnapshot ();
            if (items.Count <= 0) {
                return null;
            }

            SessionItem found = null;
            foreach (var item in items) {
                if (item is T) {
                    found = item;
                    break;
                }
            }

            if (found == null) {
                return null;
            }

            return (T)found;
        }

        /// <summary>
        /// Appends every array element, nulls included.
        /// </summary>
        public List<SessionItem> GetItems(SessionItem[] itemsArray, List<SessionItem> items = null)
        {
            if (items == null) {
                items = new List<SessionItem>();
            }

            if (itemsArray == null) {
                return items;
            }

            foreach (var item in itemsArray) {
                items.Add(item);
            }

            return items;
        }

        public List<T> GetItems<T>(T[] itemsArray, List<T> items = null)
        {
            if (items == null) {
                items = new List<T>();
            }

            if (itemsArray == null) {
                return items;
            }

            foreach (var item in itemsArray) {
                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Appends the dictionary's values to the list.
        /// </summary>
        public List<SessionItem> GetItems(Dictionary<string, SessionItem> itemsByName, List<SessionItem> items = null)
        {
            if (items == null) {
                items = new List<SessionItem>();
            }

            if (itemsByName == null) {
                return items;
            }

            foreach (var item in itemsByName) {
                items.Add (item.Value);
            }

            return items;
        }

        public List<T> GetItems<T> (Dictionary<string, T> itemsByName, List<T> items = null)
        {
            if (items == null) {
                items = new List<T>();
            }

            if (itemsByName == null) {
                return items;
            }

            foreach (var item in itemsByName) {
                items.Add (item.Value);
            }

            return items;
        }

        /// <summary>
        /// Drops items whose name repeats. When there are no duplicates it returns the input list
        /// itself rather than filling itemsSingle, so callers must use the return value; otherwise
        /// the result follows dictionary order.
        /// </summary>
        public List<SessionItem> GetItemsSingle (List<SessionItem> items, List<SessionItem> itemsSingle = null)
        {
            if (itemsSingle == null) {
                itemsSingle = new List<SessionItem>();
            }

            if (items == null) {
                return itemsSingle;
            }

            var itemsByName = GetItemsByName (items);
            if (itemsByName.Count == items.Count) {
                return items;
            }

            foreach (var item in itemsByName) {
                itemsSingle.Add (item.Value);
            }

            return itemsSingle;
        }

        /// <summary>
        /// Same behavior as the non-generic version, including returning the input list when
        /// nothing repeats.
        /// </summary>
        public List<T> GetItemsSingle<T> (List<T> items, List<T> itemsSingle = null) where T:SessionItem
        {
            if (itemsSingle == null) {
                itemsSingle = new List<T>();
            }

            if (items == null) {
                return itemsSingle;
            }

            var itemsByName = GetItemsByName (items);
            if (itemsByName.Count == items.Count) {
                return items;
            }

            foreach (var item in itemsByName) {
                itemsSingle.Add (item.Value);
            }

            return itemsSingle;
        }

        /// <summary>
        /// One-item slices contribute their OneItem directly; other slices contribute each non-null
        /// item GetItemCreatedAt returns for indexes below ItemsCounter.
        /// </summary>
        public List<SessionItem> GetItemsBySlices (List<SessionItemSlice> slices, List<SessionItem> items)
        {
            if (items == null) {
                items = new List<SessionItem> ();
            }

            foreach (var slice in slices) {
                if (slice.IsOneItem) {
                    items.Add (slice.OneItem);
                    continue;
                }

                int count = slice.ItemsCounter;
                for (int i = 0; i < count; i++) {
                    var item = slice.GetItemCreatedAt (i);
                    if (item != null) {
                        items.Add (item);
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Unlike the non-generic version, IsOneItem is not checked; every slice goes through
        /// GetItemCreatedAt&lt;T&gt;.
        /// </summary>
        public List<T> GetItemsBySlices<T, S> (List<S> slices, List<T> items)  where T:SessionItem where S:SessionItemSlice
        {
            if (items == null) {
                items = new List<T> ();
            }

            foreach (var slice in slices) {
                int count = slice.ItemsCounter;
                for (int i = 0; i < count; i++) {
                    var item = slice.GetItemCreatedAt<T> (i);
                    if (item != null) {
                        items.Add (item);
                    }
                }
            }

            return items;
        }
        #endregion

        #region Items as sources (prefab)
        /// <summary>
        /// Non-source items under ItemsSources are logged and skipped rather than registered.
        /// </summary>
        private void LoadItemsAsSourcesAsPrefab()
        {
            if (ItemsSources == null)
                return;

            var iasp = Union.Common.LoadableComponent.LoadChildren<SessionItem>(ItemsSources);
            foreach (var child in iasp) {
                if (!child.IsPrefabOrSource) {
                    Debug.LogWarning("Non prefab item found in source:" + child);
                    continue;
                }

                LoadItemAsSourceOrPrefab(child);
            }
        }

        /// <summary>
        /// Each SessionItem under ItemsAndSlices is told it is predefined and then loaded where it
        /// is, keeping world position.
        /// </summary>
        private void LoadItemsPredefined()
        {
            if (ItemsAndSlices == null) {
                return;
            }

            var items = Union.Common.LoadableComponent.LoadChildren<SessionItem>(ItemsAndSlices);
            foreach (var item in items)
            {
                item.OnItemIsPredefinedOnSession();
                LoadItem(item);
            }
        }
        #endregion

        #region Slices
        /// <summary>
        /// Builds the slice grid: cells per axis are ceil(size / unit) + 1, and the unit is then
        /// shrunk so the cells exactly span the size. E.g. size 100 with unit 30 gives ceil(3.33) +
        /// 1 = 5 cells of 20 each.
        /// </summary>
        private void LoadSlices()
        {
            if (ItemsAndSlices != null) {
                mSlices = ItemsAndSlices.GetComponentsInChildren<SessionItemSlice>(true);
            }

            if (SlicesMapSize.x > 0 && SlicesMapSize.y > 0 && SlicesMapUnit.x > 0 && SlicesMapUnit.y > 0)
            {
                slicesMapWidth = Mathf.CeilToInt(SlicesMapSize.x / SlicesMapUnit.x) + 1;
                slicesMapHeight = Mathf.CeilToInt(SlicesMapSize.y / SlicesMapUnit.y) + 1;

                SlicesMapUnit.x = SlicesMapSize.x / slicesMapWidth;
                SlicesMapUnit.y = SlicesMapSize.y / slicesMapHeight;

                // The grid is centred on the session's position at load time and does not follow
                // later moves.
                slicesMapOffset = (Vector2)transform.position - SlicesMapSize / 2;
                slicesMap = new List<SessionItemSlice>[slicesMapWidth * slicesMapHeight];
            }
        }

        private void StartSlices()
        {
        }

        /// <summary>
        /// Prepares every slice during Loading; ones without a source prefab stay unprepared until
        /// LoadItem tries again.
        /// </summary>
        private void PrepareAllSlices()
        {
            for (int i = 0; i < mSlices.Length; i++){
                PrepareSlice(mSlices[i]);
            }
        }

        /// <summary>
        /// Resolves a slice's source prefab, fixes its size, gathers its filters and enters it into
        /// every grid cell its rect touches. Without a source prefab it returns before touching
        /// anything else. A prepared slice is skipped unless isReloading is set.
        /// </summary>
        public void PrepareSlice(SessionItemSlice slice, bool isReloading = false)
        {
            if (slice == null) {
                return;
            }

            bool isPrepared = slice.IsPrepared;
            if (isPrepared && !isReloading) {
                return;
            }

            // The source is looked up only while SourcePrefab is null: first under the slice's
            // Source name, then under the slice's GameObject name.
            if (slice.SourcePrefab == null)
            {
                if (!string.IsNullOrEmpty(slice.Source)) {
                    // out writes straight into the slice's SourcePrefab field.
                    sourceItemsByName.TryGetValue(slice.Source, out slice.SourcePrefab);
                }
                if (slice.SourcePrefab == null) {
                    sourceItemsByName.TryGetValue(slice.name, out slice.SourcePrefab);
                }

                if (slice.SourcePrefab == null) {
                    return;
                }
            }

            List<SessionFilter> filterList = null;
            Dictionary<string, SessionFilter> filterListByName = null;
            // On reload the existing filter list is kept and indexed by name, so defined filters
            // already present are not added twice.
            if (isPrepared)
            {
                filterList = slice.Filters;
                filterListByName = GetFiltersByName(filterList);

                // A reload restores the sizes recorded on first preparation, so SizeScale is
                // applied to the defined values again rather than on top of an earlier result.
                slice.Size = slice.DefinedSize;
                slice.SizeOffset = slice.DefinedSizeOffset;
            }
            else
            {
                slice.DefinedSize = slice.Size;
                slice.DefinedSizeOffset = slice.SizeOffset;
            }

            // A zero size means derive it from the prefab: the prefab's valid size scaled by
            // SizeScale, with the prefab's offset added to the slice's own. E.g. prefab size (2,1)
            // with SizeScale (3,3) gives (6,3).
            if (slice.Size == Vector2.zero)
            {
                slice.Size = Vector2.Scale(slice.SourcePrefab.SizeValid, slice.SizeScale);
                slice.SizeOffset = slice.SourcePrefab.SizeOffsetValid + slice.SizeOffset;
            }
            else
                slice.Size = Vector2.Scale(slice.Size, slice.SizeScale);

            // The slice's loading callback runs only on first preparation.
            if (!isPrepared) {
                slice.OnSessionItemSliceIsLoading(this);
            }

            // Each newly added filter also records the slice, which is how GetFilterSlices finds
            // slices later.
            var definedFilters = slice.OnItemIsGatheringDefinedFilters (null);
            var filterList2 = (filterList != null) ? filterList : new List<SessionFilter> ();
            foreach (var filter in definedFilters)
            {
                if (filterListByName != null && filterListByName.ContainsKey(filter.Name))
                    continue;

                filterList2.Add (filter);
                filter.Slices.Add (slice);
            }

            slice.OnSessionItemSliceIsSettingFilterList(filterList2);

            int x0, y0, xs, ys;
            // Skipped when no grid was built or the slice's rect falls outside it.
            if (slicesMap != null && GetSliceRectOnMap(slice, out x0, out y0, out xs, out ys))
            {
                for (int iy = 0; iy < ys; iy++)
                {
                    for (int ix = 0; ix < xs; ix++)
                    {
                        // Row-major cell index: cell (2,3) in a grid 5 cells wide is 2 + 3 * 5 =
                        // 17.
                        int arrayIndex = ix + x0 + (iy + y0) * slicesMapWidth;
                        var listAtIndex = slicesMap[arrayIndex];
                        if (listAtIndex == null)
                        {
                            listAtIndex = new List<SessionItemSlice>();
                            slicesMap[arrayIndex] = listAtIndex;
                        }

                        // On reload a cell that already lists the slice does not get a second
                        // entry.
                        if (isPrepared && listAtIndex.Contains(slice)) {
                            continue;
                        }

                        listAtIndex.Add(slice);
                    }
                }
            }
        }

        /// <summary>
        /// Preparation only looks up a source while SourcePrefab is null, so the new source is set
        /// on the slice before this call.
        /// </summary>
        public void ReloadSliceByNewSource(SessionItemSlice slice)
        {
            PrepareSlice(slice, true);
        }

        /// <summary>
        /// IDs start at 0 and are unique within this session.
        /// </summary>
        public int NewSliceID()
        {
            return sliceUniqueIDCounter++;
        }

        /// <summary>
        /// All outputs are 0 and the result false for a null slice; otherwise the slice's Rect goes
        /// through GetSlicesMapRect.
        /// </summary>
        public bool GetSliceRectOnMap(SessionItemSlice slice, out int x0, out int y0, out int xs, out int ys)
        {
            x0 = y0 = xs = ys = 0;
            if (slice == null) {
                return false;
            }

            var rect = slice.Rect;
            return GetSlicesMapRect(rect, out x0, out y0, out xs, out ys);
        }

        /// <summary>
        /// Converts a world rect to grid cells, flooring the minimum edge and ceiling the maximum
        /// so partly covered cells count, then clamps to the grid. E.g. offset 0, unit 20 and a
        /// rect from x 25 to 61 give x0 = 1, x1 = 4, xs = 3. Returns false with all outputs 0 for
        /// empty rects or rects wholly outside.
        /// </summary>
        public bool GetSlicesMapRect(Rect rect, out int x0, out int y0, out int xs, out int ys)
        {
            x0 = y0 = xs = ys = 0;

            // A rect with zero or negative width or height never maps to any cell.
            if (rect.width <= 0 || rect.height <= 0) {
                return false;
            }

            x0 = Mathf.FloorToInt ((rect.xMin - slicesMapOffset.x) / SlicesMapUnit.x);
            y0 = Mathf.FloorToInt ((rect.yMin - slicesMapOffset.y) / SlicesMapUnit.y);
            int x1 = Mathf.CeilToInt ((rect.xMax - slicesMapOffset.x) / SlicesMapUnit.x);
            int y1 = Mathf.CeilToInt ((rect.yMax - slicesMapOffset.y) / SlicesMapUnit.y);

            if (x0 < 0) {
                x0 = 0;
            }

            if (y0 < 0) {
                y0 = 0;
            }

            if (x1 > slicesMapWidth) {
                x1 = slicesMapWidth;
            }

            if (y1 > slicesMapHeight) {
                y1 = slicesMapHeight;
            }

            if (x1 <= x0 || y1 <= y0) {
                x0 = y0 = xs = ys = 0;
                return false;
            }

            xs = x1 - x0;
            ys = y1 - y0;

            return true;
        }

        /// <summary>
        /// Collects distinct slices of type T from the cells under rect. Slices already in the
        /// passed list are kept and not added again, one-item slices that already hold their item
        /// are skipped, and with overlappingMin at 0 or more a slice must overlap rect at least
        /// that much by Toolkit.RectOverlapping.
        /// </summary>
        public List<T> GetSlicesFromMap<T>(Rect rect, float overlappingMin = -1, List<T> slices = null) where T : SessionItemSlice
        {
            if (slices == null) {
                slices = new List<T>();
            }

            int x0, y0, xs, ys;
            if (!GetSlicesMapRect (rect, out x0, out y0, out xs, out ys)) {
                return slices;
            }

            var slicesByID = new Dictionary<int, T> ();
            // Seeding the ID map with the passed list keeps those entries in the result.
            foreach (T slice in slices) {
                slicesByID [slice.ID] = slice;
            }

            for (int iy = 0; iy < ys; iy++) {
                for (int ix = 0; ix < xs; ix++) {
                    int arrayIndex = ix + x0 + (iy+y0) * slicesMapWidth;
                    var listAtIndex = slicesMap[arrayIndex];
                    if (listAtIndex == null) {
                        continue;
                    }

                    foreach (var slice in listAtIndex)
                    {
                        if (!(slice is T)) {
                            continue;
                        }

                        if (slice.IsOneItem && slice.OneItem != null) {
                            continue;
                        }

                        // A slice spanning several cells is met once per cell; the ID check keeps
                        // one copy.
                        if (slicesByID.ContainsKey (slice.ID)) {
                            continue;
                        }

                        if (overlappingMin >= 0)
                        {
                            float overlapping = Toolkit.RectOverlapping(slice.Rect, rect);
                            if (overlapping < overlappingMin) {
                                continue;
                            }
                        }

                        slicesByID [slice.ID] = (T)slice;
                    }
                }
            }

            // The list is rebuilt from the ID dictionary, so its previous order is not kept.
            slices.Clear ();
            foreach (var item in slicesByID) {
                slices.Add (item.Value);
            }

            return slices;
        }
        #endregion

        #region Filters
        private void LoadFilters()
        {
        }

        private void StartFilters()
        {

        }

        /// <summary>
        /// Every filter name goes through here: trimmed and lowercased, with null becoming empty.
        /// All lookups and registrations use it, so "Place " and "place" are the same filter.
        /// </summary>
        public static string FilterNameFix(string filterName)
        {
            if (string.IsNullOrEmpty(filterName)) {
                return string.Empty;
            }

            return filterName.Trim().ToLower();
        }

        /// <summary>
        /// Get-or-create: an existing filter is returned unchanged even when a different ID is
        /// asked for. A new filter gets the next automatic ID when filterID is negative; an
        /// explicit ID must be below uniqueFilterIDIndexFirst or this throws. Names that normalize
        /// to empty give null.
        /// </summary>
        public SessionFilter AddFilter(string filterName, int filterID = -1)
        {
            filterName = FilterNameFix(filterName);
            if (string.IsNullOrEmpty(filterName)) {
                return null;
            }

            SessionFilter filter = null;
            if (filtersByName.TryGetValue(filterName, out filter)) {
                return filter;
            }

            if (filterID < 0) {
                filterID = uniqueFilterIDIndex++;
            } else if (filterID >= uniqueFilterIDIndexFirst) {
                throw new UnityException("Session: AddFilter( " + filterName + ", " + filterID + "): Invalid ID, must be under " + uniqueFilterIDIndexFirst);
            }

            filter = new SessionFilter();
            filter.Name = filterName;
            filter.ID = filterID;
            filter.ItemsNumber = 0;
            filter.ItemsSnapshot.Clear();
            filter.ItemsByNameSnapshot.Clear();

            // Dictionary.Add throws when an explicit ID is already held by another filter name.
            filtersByID.Add(filterID, filter);
            filtersByName.Add(filterName, filter);

            return filter;
        }

        /// <summary>
        /// Creates the filter when it is missing, unlike GetFilterID.
        /// </summary>
        public int SeekFilterID(string filterName)
        {
            var filter = SeekFilter(filterName);
            if (filter == null) {
                return -1;
            }

            return filter.ID;
        }

        /// <summary>
        /// Same as AddFilter: the Seek... methods create filters, the Get... methods only look them
        /// up.
        /// </summary>
        public SessionFilter SeekFilter(string filterName)
        {
            return AddFilter(filterName);
        }

        public int GetFilterID(string filterName)
        {
            var filter = GetFilter(filterName);
            if (filter == null) {
                return -1;
            }

            return filter.ID;
        }

        /// <summary>
        /// Lookup only; null for empty or unknown names.
        /// </summary>
        public SessionFilter GetFilter(string filterName)
        {
            if (string.IsNullOrEmpty(filterName)) {
                return null;
            }

            filterName = FilterNameFix(filterName);

            SessionFilter filter = null;
            if (!filtersByName.TryGetValue(filterName, out filter)) {
                return null;
            }

            return filter;
        }

        /// <summary>
        /// Null for negative or unknown IDs.
        /// </summary>
        public SessionFilter GetFilter(int filterID)
        {
            if (filterID < 0) {
                return null;
            }

            SessionFilter filter = null;
            if (!filtersByID.TryGetValue(filterID, out filter)){
                return null;
            }

            return filter;
        }

        /// <summary>
        /// An unknown ID resolves to null and the call does nothing.
        /// </summary>
        public void AddFilterToItem(SessionItem item, int filterID)
        {
            AddFilterToItem(item, GetFilter(filterID));
        }

        /// <summary>
        /// Creates the filter by name when needed.
        /// </summary>
        public void AddFilterToItem(SessionItem item, string filterName)
        {
            AddFilterToItem(item, SeekFilter(filterName));
        }

        /// <summary>
        /// Links both ways: the filter stores the item in slot ItemsNumber together with the index
        /// the item reports for this filter in its own list, and the item learns its slot. A
        /// negative answer from the item means it refused, and nothing changes.
        /// </summary>
        public void AddFilterToItem(SessionItem item, SessionFilter filter)
        {
            if (item == null || filter == null) {
                return;
            }

            int filterIndex = filter.ItemsNumber;
            int filterIndexInItem = item.OnItemIsAddingToFilter(filter, filterIndex);
            if (filterIndexInItem < 0) {
                return;
            }

            int newNumber = filter.ItemsNumber + 1;
            // Growth when full: (count + 5) * 110 / 100 slots, so a filter holding 6 items in 6
            // slots grows to 12; new index slots are set to -1.
            if (newNumber > filter.Items.Length)
            {
                int l = (filter.ItemsNumber + 5) * 110 / 100;
                SessionItem[] itemsArray = new SessionItem[l];
                int[] indicesArray = new int[l];

                if (filter.ItemsNumber > 0)
                {
                    System.Array.Copy (filter.Items, itemsArray, filter.ItemsNumber);
                    System.Array.Copy (filter.FilterIndicesInItems, indicesArray, filter.ItemsNumber);
                }

                for (int i = filter.ItemsNumber; i < l; i++) {
                    indicesArray[i] = -1;
                }

                filter.Items = itemsArray;
                filter.FilterIndicesInItems = indicesArray;
            }

            filter.Items [filterIndex] = item;
            filter.FilterIndicesInItems [filterIndex] = filterIndexInItem;
            filter.ItemsNumber++;

            // The cached list and name map are cleared so the next query rebuilds them.
            filter.ItemsSnapshot.Clear();
            filter.ItemsByNameSnapshot.Clear();
        }

        /// <summary>
        /// Calls each item's own AddFilter, in list order.
        /// </summary>
        public void AddFilterToItems(List<SessionItem> items, SessionFilter filter)
        {
            if (filter == null || items == null) {
                return;
            }

            foreach (var item in items) {
                item.AddFilter(filter);
            }
        }

        public void AddFilterToItems<T> (List<T> items, SessionFilter filter) where T:SessionItem
        {
            if (filter == null || items == null) {
                return;
            }

            foreach (var item in items) {
                item.AddFilter(filter);
            }
        }

        public void RemoveFilterFromItem(SessionItem item, int filterID)
        {
            RemoveFilterFromItem(item, GetFilter(filterID));
        }

        public void RemoveFilterFromItem(SessionItem item, string filterName)
        {
            RemoveFilterFromItem(item, GetFilter(filterName));
        }

        /// <summary>
        /// Swap-removal: the item reports its slot, the last entry moves into that slot and is told
        /// its new position, and the tail slot is cleared. E.g. removing A from [A,B,C] leaves
        /// [C,B], with C told it is now in slot 0, so order is not kept.
        /// </summary>
        public void RemoveFilterFromItem(SessionItem item, SessionFilter filter)
        {
            if (item == null || filter == null) {
                return;
            }

            var filterIndex = item.OnItemIsRemovingFromFilter (filter, -1);
            if (filterIndex < 0) {
                return;
            }

            // A slot at or past the count means the item and the filter disagree, which throws.
            if (filterIndex >= filter.ItemsNumber) {
                throw new UnityException("Wrong session item index stored for filter!");
            }

            int lastFilterIndex = filter.ItemsNumber - 1;
            if (filterIndex < lastFilterIndex)
            {
                var itemAtLast = filter.Items [lastFilterIndex];
                var indexOfFilter = filter.FilterIndicesInItems [lastFilterIndex];

                filter.Items [filterIndex] = itemAtLast;
                filter.FilterIndicesInItems [filterIndex] = indexOfFilter;

                itemAtLast.OnItemIndexInFilterIsChanged(filter, indexOfFilter, filterIndex);
            }

            filter.Items [lastFilterIndex] = null;
            filter.FilterIndicesInItems [lastFilterIndex] = -1;
            filter.ItemsNumber--;

            filter.ItemsSnapshot.Clear();
            filter.ItemsByNameSnapshot.Clear();
        }

        /// <summary>
        /// Updates the index of the filter inside the item stored at slot itemIndex, for when that
        /// index changes on the item's side; negative arguments and nulls are ignored.
        /// </summary>
        public void OnFilterIndexInItemIsChanged (SessionItem item, SessionFilter filter, int itemIndex, int newFilterIndexInItem)
        {
            if (item == null || filter == null || itemIndex < 0 || newFilterIndexInItem < 0) {
                return;
            }

            if (itemIndex >= filter.ItemsNumber) {
                throw new UnityException("Wrong session item index stored for filter!");
            }

            filter.FilterIndicesInItems [itemIndex] = newFilterIndexInItem;

            filter.ItemsSnapshot.Clear();
            filter.ItemsByNameSnapshot.Clear();
        }

        /// <summary>
        /// Whole-word search in a filters text: a hit counts only when it starts the text or
        /// follows a split character, and, unless isPrefix, also ends the text or is followed by
        /// one. E.g. searching "red" in "reddish" + separator + "red" fails at 0 because "d"
        /// follows, then matches the second word; with isPrefix the first hit already counts.
        /// </summary>
        public bool IsFilterDefinedInFilters(string filtersText, string filterName, bool isPrefix = false)
        {
            if (string.IsNullOrEmpty(filterName) || string.IsNullOrEmpty(filtersText)) {
                return false;
            }

            filtersText = FilterNameFix(filtersText);
            filterName = FilterNameFix(filterName);

            for (int i = 0; i < filtersText.Length;)
            {
                int found = filtersText.IndexOf(filterName, i);
                if (found < 0) {
                    break;
                }

                // The search resumes after the hit's end.
                i = found + filterName.Length;

                if (found > 0 && filtersText[found-1] != SessionFilter.FiltersSplitChar1 && filtersText[found-1] != SessionFilter.FiltersSplitChar2) {
                    continue;
                }

                if (!isPrefix && i < filtersText.Length && filtersText[i] != SessionFilter.FiltersSplitChar1 && filtersText[i] != SessionFilter.FiltersSplitChar2) {
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Splits the text on the split characters and looks up each existing filter, skipping
        /// unknown names and filters already in the list; no filter is created.
        /// </summary>
        public List<SessionFilter> GetFilters(string filtersText, List<SessionFilter> filters = null)
        {
            if (filters == null) {
                filters = new List<SessionFilter>();
            }

            if (string.IsNullOrEmpty(filtersText)) {
                return filters;
            }

            filtersText = filtersText.Trim();
            if (string.IsNullOrEmpty(filtersText)) {
                return filters;
            }

            var filterTextList = filtersText.Split(SessionFilter.FiltersSplitChars, System.StringSplitOptions.RemoveEmptyEntries);
            if (filterTextList.Length <= 0) {
                return filters;
            }

            // With a single name, List.Contains is used instead of building a name map.
            if (filterTextList.Length == 1)
            {
                var filter = GetFilter(filterTextList [0]);
                if (filter != null && !filters.Contains (filter)) {
                    filters.Add (filter);
                }

                return filters;
            }

            var filtersByName = GetFiltersByName(filters);
            foreach (var filterText in filterTextList)
            {
                var filter = GetFilter(filterText);
                if (filter == null || filtersByName.ContainsKey(filter.Name)) {
                    continue;
                }

                filters.Add(filter);
                filtersByName[filter.Name] = filter;
            }

            return filters;
        }

        /// <summary>
        /// Appends each filter name followed by the first split character, so the result ends with
        /// a separator: existing "a" plus filters b and c gives "a", separator, "b", separator,
        /// "c", separator. A null or empty filter list returns the text unchanged.
        /// </summary>
        public string AddFiltersToText(List<SessionFilter> filters, string filtersText = null)
        {
            if (filters == null) {
                return filtersText;
            }

            if (filters.Count <= 0) {
                return filtersText;
            }

            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(filtersText))
            {
                sb.Append(filtersText.Trim());
                if (sb.Length > 0) {
                    sb.Append(SessionFilter.FiltersSplitChars[0]);
                }
            }

            foreach (var filter in filters)
            {
                sb.Append(filter.Name);
                sb.Append(SessionFilter.FiltersSplitChars[0]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Joins two trimmed texts with one separator; when either is empty the other is returned,
        /// which may be null.
        /// </summary>
        public string MergeFiltersText (string filtersText1, string filtersText2)
        {
            if (filtersText1 != null) {
                filtersText1 = filtersText1.Trim ();
            }

            if (filtersText2 != null) {
                filtersText2 = filtersText2.Trim ();
            }

            if (string.IsNullOrEmpty (filtersText1)) {
                return filtersText2;
            }

            if (string.IsNullOrEmpty (filtersText2)) {
                return filtersText1;
            }

            return filtersText1 + SessionFilter.FiltersSplitChars [0] + filtersText2;
        }

        /// <summary>
        /// Same as GetFilters(string) but creates missing filters through SeekFilter.
        /// </summary>
        public List<SessionFilter> SeekFilters(string filtersText, List<SessionFilter> filters = null)
        {
            if (filters == null) {
                filters = new List<SessionFilter>();
            }

            if (string.IsNullOrEmpty(filtersText)) {
                return filters;
            }

            filtersText = filtersText.Trim();
            if (string.IsNullOrEmpty(filtersText)) {
                return filters;
            }

            var filterTextList = filtersText.Split(SessionFilter.FiltersSplitChars, System.StringSplitOptions.RemoveEmptyEntries);
            if (filterTextList.Length <= 0) {
                return filters;
            }

            if (filterTextList.Length == 1)
            {
                var filter = SeekFilter(filterTextList [0]);
                if (!filters.Contains (filter)) {
                    filters.Add (filter);
                }

                return filters;
            }

            var filtersByName = GetFiltersByName(filters);
            foreach (var filterText in filterTextList)
            {
                var filter = SeekFilter(filterText);
                if (filtersByName.ContainsKey(filter.Name)) {
                    continue;
                }

                filters.Add(filter);
                filtersByName[filter.Name] = filter;
            }

            return filters;
        }

        /// <summary>
        /// Appends the dictionary's filters to the list.
        /// </summary>
        public List<SessionFilter> GetFilters(Dictionary<string, SessionFilter> filtersByName, List<SessionFilter> filters = null)
        {
            if (filters == null) {
                filters = new List<SessionFilter>();
            }

            if (filtersByName == null) {
                return filters;
            }

            foreach (var filterEntry in filtersByName) {
                filters.Add(filterEntry.Value);
            }

            return filters;
        }

        /// <summary>
        /// Keyed by filter name; the first filter with a name wins.
        /// </summary>
        public Dictionary<string, SessionFilter> GetFiltersByName(List<SessionFilter> filters, Dictionary<string, SessionFilter> filtersByName = null)
        {
            if (filtersByName == null) {
                filtersByName = new Dictionary<string, SessionFilter>();
            }

            if (filters == null) {
                return filtersByName;
            }

            foreach (var filter in filters) {
                if (filtersByName.ContainsKey(filter.Name)) {
                    continue;
                }

                filtersByName[filter.Name] = filter;
            }

            return filtersByName;
        }

        /// <summary>
        /// Drops filters whose name repeats; with no duplicates the input list itself is returned
        /// instead of the output list.
        /// </summary>
        public List<SessionFilter> GetFiltersSingle(List<SessionFilter> sourceFilters, List<SessionFilter> filters = null)
        {
            if (filters == null) {
                filters = new List<SessionFilter>();
            }

            if (sourceFilters == null) {
                return filters;
            }

            var filtersByName = GetFiltersByName(sourceFilters);
            if (filtersByName.Count == sourceFilters.Count) {
                return sourceFilters;
            }

            foreach (var filterEntry in filtersByName) {
                filters.Add(filterEntry.Value);
            }

            return filters;
        }

        /// <summary>
        /// Keeps source filters whose name is a key of filterFiltersByName (New, Inclusive) or is
        /// not (Exclusive), never adding a name twice. New and Inclusive differ only in that New
        /// clears the output first.
        /// </summary>
        public List<SessionFilter> FilterFilters(List<SessionFilter> sourceFilters, Dictionary<string, SessionFilter> filterFiltersByName, List<SessionFilter> filters = null, FilterOperands filterOperands = FilterOperands.Inclusive)
        {
            if (filters == null) {
                filters = new List<SessionFilter>();
            }

            if (filterOperands == FilterOperands.New)
            {
                filters.Clear();

                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (filterFiltersByName.ContainsKey(filter.Name) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }
            else if (filterOperands == FilterOperands.Inclusive)
            {
                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (filterFiltersByName.ContainsKey(filter.Name) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }
            else if (filterOperands == FilterOperands.Exclusive)
            {
                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (!filterFiltersByName.ContainsKey(filter.Name) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }

            return filters;
        }

        /// <summary>
        /// The part is normalized (trimmed and lowercased) before the substring test; an empty part
        /// matches nothing.
        /// </summary>
        public bool IsAnyFiltersByPart (List<SessionFilter> filters, string filterNamePart)
        {
            if (filters == null) {
                return false;
            }

            filterNamePart = FilterNameFix(filterNamePart);
            if (string.IsNullOrEmpty(filterNamePart)) {
                return false;
            }

            foreach (var filter in filters)
            {
                if (filter.Name.Contains(filterNamePart)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same three modes as FilterFilters with a substring test on the normalized part; an empty
        /// part returns the output untouched, even in New mode.
        /// </summary>
        public List<SessionFilter> FilterFiltersByPart(List<SessionFilter> sourceFilters, string filterNamePart, List<SessionFilter> filters = null, FilterOperands filterOperands = FilterOperands.Inclusive)
        {
            if (filters == null) {
                filters = new List<SessionFilter>();
            }

            filterNamePart = FilterNameFix(filterNamePart);
            if (string.IsNullOrEmpty(filterNamePart)) {
                return filters;
            }

            if (filterOperands == FilterOperands.New)
            {
                filters.Clear();

                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (filter.Name.Contains(filterNamePart) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }
            else if (filterOperands == FilterOperands.Inclusive)
            {
                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (filter.Name.Contains(filterNamePart) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }
            else if (filterOperands == FilterOperands.Exclusive)
            {
                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (!filter.Name.Contains(filterNamePart) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }

            return filters;
        }

        /// <summary>
        /// Like IsAnyFiltersByPart but tests the start of each name.
        /// </summary>
        public bool IsAnyFiltersByPrefix(List<SessionFilter> filters, string filterNamePrefix)
        {
            if (filters == null) {
                return false;
            }

            filterNamePrefix = FilterNameFix(filterNamePrefix);
            if (string.IsNullOrEmpty(filterNamePrefix)) {
                return false;
            }

            foreach (var filter in filters)
            {
                if (filter.Name.StartsWith(filterNamePrefix)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same three modes as FilterFilters with a StartsWith test; an empty prefix returns the
        /// output untouched.
        /// </summary>
        public List<SessionFilter> FilterFiltersByPrefix(List<SessionFilter> sourceFilters, string filterNamePrefix, List<SessionFilter> filters = null, FilterOperands filterOperands = FilterOperands.Inclusive)
        {
            if (filters == null) {
                filters = new List<SessionFilter>();
            }

            filterNamePrefix = FilterNameFix(filterNamePrefix);
            if (string.IsNullOrEmpty(filterNamePrefix)) {
                return filters;
            }

            if (filterOperands == FilterOperands.New)
            {
                filters.Clear();

                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (filter.Name.StartsWith(filterNamePrefix) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }
            else if (filterOperands == FilterOperands.Inclusive)
            {
                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (filter.Name.StartsWith(filterNamePrefix) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }
            else if (filterOperands == FilterOperands.Exclusive)
            {
                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (!filter.Name.StartsWith(filterNamePrefix) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }

            return filters;
        }

        /// <summary>
        /// Like IsAnyFiltersByPart but tests the end of each name.
        /// </summary>
        public bool IsAnyFiltersBySuffix (List<SessionFilter> filters, string filterNameSuffix)
        {
            if (filters == null) {
                return false;
            }

            filterNameSuffix = FilterNameFix (filterNameSuffix);
            if (string.IsNullOrEmpty (filterNameSuffix)) {
                return false;
            }

            foreach (var filter in filters) {
                if (filter.Name.EndsWith (filterNameSuffix)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same three modes as FilterFilters with an EndsWith test; an empty suffix returns the
        /// output untouched.
        /// </summary>
        public List<SessionFilter> FilterFiltersBySuffix (List<SessionFilter> sourceFilters, string filterNameSuffix, List<SessionFilter> filters = null, FilterOperands filterOperands = FilterOperands.Inclusive)
        {
            if (filters == null) {
                filters = new List<SessionFilter>();
            }

            filterNameSuffix = FilterNameFix(filterNameSuffix);
            if (string.IsNullOrEmpty(filterNameSuffix)) {
                return filters;
            }

            if (filterOperands == FilterOperands.New)
            {
                filters.Clear();

                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (filter.Name.EndsWith(filterNameSuffix) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }
            else if (filterOperands == FilterOperands.Inclusive)
            {
                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (filter.Name.EndsWith(filterNameSuffix) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }
            else if (filterOperands == FilterOperands.Exclusive)
            {
                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (!filter.Name.EndsWith(filterNameSuffix) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }

            return filters;
        }

        /// <summary>
        /// Same three modes as FilterFilters, where a filter matches when
        /// Globals.Current.HasLanguage accepts its name.
        /// </summary>
        public List<SessionFilter> FilterFiltersByLanguage(List<SessionFilter> sourceFilters, List<SessionFilter> filters = null, FilterOperands filterOperands = FilterOperands.Inclusive)
        {
            if (filters == null) {
                filters = new List<SessionFilter>();
            }

            var globals = Globals.Current;
            if (filterOperands == FilterOperands.New)
            {
                filters.Clear();

                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (globals.HasLanguage(filter.Name) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }
            else if (filterOperands == FilterOperands.Inclusive)
            {
                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (globals.HasLanguage(filter.Name) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }
            else if (filterOperands == FilterOperands.Exclusive)
            {
                var filtersByName = GetFiltersByName(filters);
                foreach (var filter in sourceFilters)
                {
                    if (!globals.HasLanguage(filter.Name) && !filtersByName.ContainsKey(filter.Name))
                    {
                        filters.Add(filter);
                        filtersByName[filter.Name] = filter;
                    }
                }
            }

            return filters;
        }

        /// <summary>
        /// For each Place item takes its place filter, or its counting filter when isForCounting is
        /// set; with an item given, only filters that item carries are kept. No duplicate check is
        /// done.
        /// </summary>
        public List<SessionFilter> GetFiltersOfPlaces(SessionItem item = null, bool isForCounting = false, List<SessionFilter> filters = null)
        {
            if (filters == null) {
                filters = new List<SessionFilter>();
            }

            var places = Places;
            foreach (var place in places)
            {
                var placeFilter = place.GetFilter (isForCounting ? place.FilterPlaceForCounting : place.FilterPlace);

                if (item != null && !item.HasFilter(placeFilter)) {
                    continue;
                }

                filters.Add (placeFilter);
            }

            return filters;
        }

        /// <summary>
        /// Item at position index in the filter's cached list, or null when out of range.
        /// </summary>
        public SessionItem GetFilterItem(SessionFilter filter, int index = 0)
        {
            var items = GetFilterItems(filter);
            if (index < 0 || index >= items.Count || items.Count <= 0) {
                return null;
            }

            return items[index];
        }

        /// <summary>
        /// index counts only items of type T, so index 1 is the second T; the bounds check uses the
        /// full list size.
        /// </summary>
        public T GetFilterItem<T>(SessionFilter filter, int index = 0) where T : SessionItem
        {
            var items = GetFilterItems(filter);
            if (index < 0 || index >= items.Count || items.Count <= 0) {
                return null;
            }

            foreach (var item in items) {
                if (item is T) {
                    if (index <= 0) {
                        return (T)item;
                    }

                    index--;
                }
            }

            return null;
        }

        /// <summary>
        /// Union of the filters' items with one entry per item name, returned in dictionary order.
        /// </summary>
        public List<SessionItem> GetFilterItems(List<SessionFilter> filters, List<SessionItem> items = null)
        {
            if (items == null) {
                items = new List<SessionItem>();
            }

            if (filters == null) {
                return items;
            }

            Dictionary<string, SessionItem> itemsByName = new Dictionary<string, SessionItem>();
            foreach(var filter in filters) {
                List<SessionItem> itemsOfFilter = GetFilterItems(filter);
                if (itemsOfFilter.Count <= 0) {
                    continue;
                }

                foreach(var item in itemsOfFilter) {
                    if (itemsByName.ContainsKey(item.Name)) {
                        continue;
                    }

                    itemsByName[item.Name] = item;
                }
            }

            return GetItems(itemsByName);
        }

        /// <summary>
        /// Same union, keeping only items of type T.
        /// </summary>
        public List<T> GetFilterItems<T>(List<SessionFilter> filters, List<T> itemsT = null) where T : SessionItem
        {
            if (itemsT == null) {
                itemsT = new List<T>();
            }

            if (filters == null) {
                return itemsT;
            }

            Dictionary<string, T> itemsByName = new Dictionary<string, T>();
            foreach(var filter in filters) {
                List<SessionItem> itemsOfFilter = GetFilterItems(filter);
                if (itemsOfFilter.Count <= 0) {
                    continue;
                }

                foreach(var item in itemsOfFilter) {
                    if (!(item is T)) {
                        continue;
                    }

                    if (itemsByName.ContainsKey(item.Name)) {
                        continue;
                    }

                    itemsByName[item.Name] = (T)item;
                }
            }

            return GetItems(itemsByName);
        }

        /// <summary>
        /// Returns the filter's cached list, built from the first ItemsNumber array slots when
        /// empty; every add, remove or index change clears it, and all callers share the same list
        /// object. A null filter gives a fresh empty list.
        /// </summary>
        public List<SessionItem> GetFilterItems(SessionFilter filter) {
            if (filter == null) {
                return new List<SessionItem>();
            }

            if (filter.ItemsSnapshot.Count <= 0 && filter.ItemsNumber > 0)
            {
                for (int i = 0; i < filter.ItemsNumber; i++) {
                    var item = filter.Items [i];
                    filter.ItemsSnapshot.Add (item);
                }
            }

            return filter.ItemsSnapshot;
        }

        public List<T> GetFilterItems<T>(SessionFilter filter, List<T> itemsT = null) where T : SessionItem
        {
            if (itemsT == null) {
                itemsT = new List<T>();
            }

            var items = GetFilterItems(filter);
            if (items.Count <= 0) {
                return itemsT;
            }

            foreach (var item in items) {
                if (item is T) {
                    itemsT.Add((T)item);
                }
            }

            return itemsT;
        }

        /// <summary>
        /// Cached name map, rebuilt when empty; when two items share a name the later one is
        /// stored.
        /// </summary>
        public Dictionary<string, SessionItem> GetFilterItemsByName(SessionFilter filter) {
            if (filter == null) {
                return new Dictionary<string, SessionItem>();
            }

            if (filter.ItemsByNameSnapshot.Count <= 0 && filter.ItemsNumber > 0)
            {
                for (int i = 0; i < filter.ItemsNumber; i++)
                {
                    var item = filter.Items [i];
                    filter.ItemsByNameSnapshot[item.Name] = item;
                }
            }

            return filter.ItemsByNameSnapshot;
        }

        /// <summary>
        /// Built fresh on each call from the filter's items of type T, the first item per name
        /// winning.
        /// </summary>
        public Dictionary<string, T> GetFilterItemsByName<T>(SessionFilter filter) where T : SessionItem
        {
            if (filter == null) {
                return new Dictionary<string, T>();
            }

            var items = GetFilterItems<T>(filter);
            if (items.Count <= 0) {
                return new Dictionary<string, T>();
            }

            return GetItemsByName(items);
        }

        /// <summary>
        /// Combines by item name. New replaces the target with the deduplicated source; Add appends
        /// the source and deduplicates; Sub drops target items whose names are in the source;
        /// Filter keeps only target items whose names are in the source, and an empty source clears
        /// the target. For the other modes an empty or null source leaves the target as it is. When
        /// deduplication or a rebuild changes anything a new list is returned, so use the return
        /// value.
        /// </summary>
        public List<SessionItem> CopyItems (List<SessionItem> sourceItems, List<SessionItem> items = null, CopyOperands copyOperands = CopyOperands.Add)
        {
            if (items == null) {
                items = new List<SessionItem> ();
            }

            bool noSource = false;
            if (sourceItems == null) {
                noSource = true;
            } else if (sourceItems.Count <= 0) {
                noSource = true;
            }

            if (copyOperands == CopyOperands.New) {
                if (noSource) {
                    return items;
                }

                sourceItems = GetItemsSingle (sourceItems);

                items.Clear ();
                foreach (var item in sourceItems) {
                    items.Add (item);
                }
            } else if (copyOperands == CopyOperands.Add) {
                if (noSource) {
                    return items;
                }

                foreach (var item in sourceItems) {
                    items.Add (item);
                }

                items = GetItemsSingle (items);
            } else if (copyOperands == CopyOperands.Sub) {
                if (noSource) {
                    return items;
                }

                var itemsByName = GetItemsByName (items);
                foreach (var item in sourceItems) {
                    if (itemsByName.ContainsKey (item.Name)) {
                        itemsByName.Remove (item.Name);
                    }
                }

                // Rebuilt when the counts differ, that is after a removal or when the target
                // already held duplicate names; the rebuilt list follows dictionary order.
                if (items.Count != itemsByName.Count) {
                    items = GetItems (itemsByName);
                }
            } else if (copyOperands == CopyOperands.Filter) {
                if (noSource) {
                    items.Clear ();
                    return items;
                }

                var itemsByName = GetItemsByName (items);
                var sourceItemsByName = GetItemsByName (sourceItems);
                // Iterates the list while removing from the separate name map, so the enumerated
                // list is not modified.
                foreach (var item in items) {
                    if (!sourceItemsByName.ContainsKey (item.Name)) {
                        itemsByName.Remove (item.Name);
                    }
                }

                if (items.Count != itemsByName.Count) {
                    items = GetItems (itemsByName);
                }
            }

            return items;
        }

        /// <summary>
        /// Same four modes as the non-generic CopyItems, keyed by item name.
        /// </summary>
        public List<T> CopyItems<T> (List<T> sourceItems, List<T> items = null, CopyOperands copyOperands = CopyOperands.Add) where T:SessionItem
        {
            if (items == null) {
                items = new List<T> ();
            }

            bool noSource = false;
            if (sourceItems == null) {
                noSource = true;
            } else if (sourceItems.Count <= 0) {
                noSource = true;
            }

            if (copyOperands == CopyOperands.New) {
                if (noSource) {
                    return items;
                }

                sourceItems = GetItemsSingle (sourceItems);

                items.Clear ();
                foreach (var item in sourceItems) {
                    items.Add (item);
                }
            } else if (copyOperands == CopyOperands.Add) {
                if (noSource) {
                    return items;
                }

                foreach (var item in sourceItems) {
                    items.Add (item);
                }

                items = GetItemsSingle (items);
            } else if (copyOperands == CopyOperands.Sub) {
                if (noSource) {
                    return items;
                }

                var itemsByName = GetItemsByName (items);
                foreach (var item in sourceItems) {
                    if (itemsByName.ContainsKey (item.Name)) {
                        itemsByName.Remove (item.Name);
                    }
                }

                if (items.Count != itemsByName.Count) {
                    items = GetItems (itemsByName);
                }
            } else if (copyOperands == CopyOperands.Filter) {
                if (noSource) {
                    items.Clear ();
                    return items;
                }

                var itemsByName = GetItemsByName (items);
                var sourceItemsByName = GetItemsByName (sourceItems);
                foreach (var item in items) {
                    if (!sourceItemsByName.ContainsKey (item.Name)) {
                        itemsByName.Remove (item.Name);
                    }
                }

                if (items.Count != itemsByName.Count) {
                    items = GetItems (itemsByName);
                }
            }

            return items;
        }

        /// <summary>
        /// Without sourceItems, the filter's own items are merged into the output through the
        /// matching CopyItems mode (New, Add, Sub). With sourceItems, each source item is kept when
        /// its name is (New, Inclusive) or is not (Exclusive) among the filter's item names,
        /// without repeating names already in the output. A null filter returns the output
        /// untouched.
        /// </summary>
        public List<SessionItem> FilterItems (SessionFilter filter, List<SessionItem> sourceItems = null, List<SessionItem> items = null, FilterOperands filterOperands = FilterOperands.Inclusive)
        {
            if (items == null) {
                items = new List<SessionItem> ();
            }

            if (filterOperands == FilterOperands.New) {
                if (filter == null) {
                    return items;
                }

                if (sourceItems == null) {
                    return CopyItems (GetFilterItems (filter), items, CopyOperands.New);
                }

                items.Clear ();
                var filterItemsByName = GetFilterItemsByName (filter);
                foreach (var item in sourceItems) {
                    if (filterItemsByName.ContainsKey (item.Name)) {
                        items.Add (item);
                    }
                }
            } else if (filterOperands == FilterOperands.Inclusive) {
                if (filter == null) {
                    return items;
                }

                if (sourceItems == null) {
                    return CopyItems (GetFilterItems (filter), items, CopyOperands.Add);
                }

                var itemsByName = GetItemsByName (items);
                var filterItemsByName = GetFilterItemsByName (filter);
                foreach (var item in sourceItems) {
                    if (filterItemsByName.ContainsKey (item.Name) && !itemsByName.ContainsKey (item.Name)) {
                        items.Add (item);
                        itemsByName [item.Name] = item;
                    }
                }
            } else if (filterOperands == FilterOperands.Exclusive) {
                if (filter == null) {
                    return items;
                }

                if (sourceItems == null) {
                    return CopyItems (GetFilterItems (filter), items, CopyOperands.Sub);
                }

                var itemsByName = GetItemsByName (items);
                var filterItemsByName = GetFilterItemsByName (filter);
                foreach (var item in sourceItems) {
                    if (!filterItemsByName.ContainsKey (item.Name) && !itemsByName.ContainsKey (item.Name)) {
                        items.Add (item);
                        itemsByName [item.Name] = item;
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Same rules as FilterItems, with the filter's items limited to type T.
        /// </summary>
        public List<T> FilterItems<T> (SessionFilter filter, List<T> sourceItems = null, List<T> items = null, FilterOperands filterOperands = FilterOperands.Inclusive) where T:SessionItem
        {
            if (items == null) {
                items = new List<T> ();
            }

            if (filterOperands == FilterOperands.New) {
                if (filter == null) {
                    return items;
                }

                if (sourceItems == null) {
                    return CopyItems (GetFilterItems<T> (filter), items, CopyOperands.New);
                }

                items.Clear ();
                var filterItemsByName = GetFilterItemsByName<T> (filter);
                foreach (T item in sourceItems) {
                    if (filterItemsByName.ContainsKey (item.Name)) {
                        items.Add (item);
                    }
                }
            } else if (filterOperands == FilterOperands.Inclusive) {
                if (filter == null) {
                    return items;
                }

                if (sourceItems == null) {
                    return CopyItems (GetFilterItems<T> (filter), items, CopyOperands.Add);
                }

                var itemsByName = GetItemsByName (items);
                var filterItemsByName = GetFilterItemsByName<T> (filter);
                foreach (T item in sourceItems) {
                    if (filterItemsByName.ContainsKey (item.Name) && !itemsByName.ContainsKey (item.Name)) {
                        items.Add (item);
                        itemsByName [item.Name] = item;
                    }
                }
            } else if (filterOperands == FilterOperands.Exclusive) {
                if (filter == null) {
                    return items;
                }

                if (sourceItems == null) {
                    return CopyItems (GetFilterItems<T> (filter), items, CopyOperands.Sub);
                }

                var itemsByName = GetItemsByName (items);
                var filterItemsByName = GetFilterItemsByName<T> (filter);
                foreach (T item in sourceItems) {
                    if (!filterItemsByName.ContainsKey (item.Name) && !itemsByName.ContainsKey (item.Name)) {
                        items.Add (item);
                        itemsByName [item.Name] = item;
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Always a new list, holding the items whose overlap with rect by Toolkit.RectOverlapping
        /// is at least overlappingMin.
        /// </summary>
        public List<SessionItem> FilterItemsByRect(List<SessionItem> items, Rect rect, float overlappingMin)
        {
            var returnItems = new List<SessionItem> ();
            foreach (SessionItem item in items) {
                float overlapping = Toolkit.RectOverlapping (item.Rect, rect);
                if (overlapping >= overlappingMin) {
                    returnItems.Add (item);
                }
            }

            return returnItems;
        }

        public List<T> FilterItemsByRect<T>(List<T> items, Rect rect, float overlappingMin) where T:SessionItem
        {
            var returnItems = new List<T> ();
            foreach (T item in items) {
                float overlapping = Toolkit.RectOverlapping (item.Rect, rect);
                if (overlapping >= overlappingMin) {
                    returnItems.Add (item);
                }
            }

            return returnItems;
        }

        /// <summary>
        /// Since S derives from T, the is T test only drops null elements.
        /// </summary>
        public List<T> FilterItemsByType<T, S>(List<S> sourceItems, List<T> items = null) where T:SessionItem where S:T
        {
            if (items == null) {
                items = new List<T> ();
            }

            if (sourceItems == null) {
                return items;
            }

            foreach (var item in sourceItems) {
                if (item is T) {
                    items.Add (item);
                }
            }

            return items;
        }

        /// <summary>
        /// Keeps elements that are not of subtype S; null elements are kept as well, since null is
        /// not S.
        /// </summary>
        public List<T> RemoveItemsByType<T, S>(List<T> sourceItems, List<T> items = null) where T:SessionItem where S:T
        {
            if (items == null) {
                items = new List<T> ();
            }

            if (sourceItems == null) {
                return items;
            }

            foreach (var item in sourceItems) {
                if (!(item is S)) {
                    items.Add (item);
                }
            }

            return items;
        }

        /// <summary>
        /// Distinct filters carried by the items, one per name.
        /// </summary>
        public List<SessionFilter> GetFiltersOfItems(List<SessionItem> items, List<SessionFilter> filters = null) {
            return GetFilters (GetFiltersByNameOfItems (items), filters);
        }

        public List<SessionFilter> GetFiltersOfItems<T>(List<T> items, List<SessionFilter> filters = null) where T:SessionItem {
            return GetFilters (GetFiltersByNameOfItems (items), filters);
        }

        /// <summary>
        /// The first filter met with a given name wins; each item's filters are gathered into a
        /// reused scratch list.
        /// </summary>
        public Dictionary<string, SessionFilter> GetFiltersByNameOfItems (List<SessionItem> items, Dictionary<string, SessionFilter> filtersByName = null)
        {
            if (filtersByName == null) {
                filtersByName = new Dictionary<string, SessionFilter> ();
            }

            if (items == null) {
                return filtersByName;
            }

            var itemFilters = new List<SessionFilter> ();
            foreach (var item in items) {
                itemFilters.Clear();
                itemFilters = item.GetFilters (itemFilters);

                foreach (var filter in itemFilters) {
                    if (filtersByName.ContainsKey (filter.Name)) {
                        continue;
                    }

                    filtersByName [filter.Name] = filter;
                }
            }

            return filtersByName;
        }

        public Dictionary<string, SessionFilter> GetFiltersByNameOfItems<T> (List<T> items, Dictionary<string, SessionFilter> filtersByName = null) where T:SessionItem
        {
            if (filtersByName == null) {
                filtersByName = new Dictionary<string, SessionFilter> ();
            }

            if (items == null) {
                return filtersByName;
            }

            var itemFilters = new List<SessionFilter> ();
            foreach (var item in items) {
                itemFilters.Clear();
                itemFilters = item.GetFilters (itemFilters);

                foreach (var filter in itemFilters) {
                    if (filtersByName.ContainsKey (filter.Name)) {
                        continue;
                    }

                    filtersByName [filter.Name] = filter;
                }
            }

            return filtersByName;
        }

        /// <summary>
        /// Groups filters by the part of the name before FilterTag, searching for the tag only
        /// after an optional prefix. E.g. with prefix "a." the name "a.b.c" groups under "a.b", and
        /// without a prefix "x.y" groups under "x". Names without the tag, or with it at index 0,
        /// keep their full name.
        /// </summary>
        public Dictionary<string, List<SessionFilter>> GetFiltersByBaseName(List<SessionFilter> filters, string prefix = null)
        {
            var dict = new Dictionary<string, List<SessionFilter>>();
            if (filters == null) {
                return dict;
            }

            foreach (var filter in filters)
            {
                int ixM = 0;
                if (!string.IsNullOrEmpty(prefix) && filter.Name.StartsWith(prefix)) {
                    ixM = prefix.Length;
                }

                var name = filter.Name;
                int x = name.IndexOf(FilterTag, ixM);
                if (x > 0) {
                    name = name.Substring(0, x);
                }

                List<SessionFilter> list = null;
                if (!dict.TryGetValue(name, out list))
                {
                    list = new List<SessionFilter>();
                    dict[name] = list;
                }

                list.Add(filter);
            }

            return dict;
        }

        /// <summary>
        /// index counts only slices that can create an item; null when fewer exist.
        /// </summary>
        public SessionItemSlice GetFilterSlice(SessionFilter filter, int index = 0)
        {
            if (filter == null) {
                return null;
            }

            var slices = filter.Slices;
            if (index < 0 || index >= slices.Count || slices.Count <= 0) {
                return null;
            }

            foreach (var slice in slices) {
                if (slice.IsCreatingItem) {
                    if (index <= 0) {
                        return slice;
                    }

                    index--;
                }
            }

            return null;
        }

        /// <summary>
        /// index counts only item-creating slices of type T.
        /// </summary>
        public T GetFilterSlice<T>(SessionFilter filter, int index = 0) where T : SessionItemSlice
        {
            if (filter == null) {
                return null;
            }

            var slices = filter.Slices;
            if (index < 0 || index >= slices.Count || slices.Count <= 0) {
                return null;
            }

            foreach (var slice in slices) {
                if (slice.IsCreatingItem && slice is T) {
                    if (index <= 0) {
                        return (T)slice;
                    }

                    index--;
                }
            }

            return null;
        }

        public List<SessionItemSlice> GetFilterSlices(string filterName, List<SessionItemSlice> slices = null)
        {
            return GetFilterSlices(GetFilter(filterName), slices);
        }

        /// <summary>
        /// Appends the filter's slices that can currently create an item.
        /// </summary>
        public List<SessionItemSlice> GetFilterSlices(SessionFilter filter, List<SessionItemSlice> slices = null)
        {
            if (slices == null) {
                slices = new List<SessionItemSlice>();
            }

            if (filter == null) {
                return slices;
            }

            foreach (var slice in filter.Slices) {
                if (slice.IsCreatingItem) {
                    slices.Add(slice);
                }
            }

            return slices;
        }

        public List<T> GetFilterSlices<T>(string filterName, List<T> slicesT = null) where T : SessionItemSlice
        {
            return GetFilterSlices(GetFilter(filterName), slicesT);
        }

        /// <summary>
        /// Appends the filter's item-creating slices of type T.
        /// </summary>
        public List<T> GetFilterSlices<T>(SessionFilter filter, List<T> slicesT = null) where T : SessionItemSlice
        {
            if (slicesT == null) {
                slicesT = new List<T>();
            }

            if (filter == null) {
                return slicesT;
            }

            var slices = filter.Slices;
            if (slices.Count <= 0) {
                return slicesT;
            }

            foreach (var slice in slices) {
                if (slice.IsCreatingItem && slice is T) {
                    slicesT.Add((T)slice);
                }
            }

            return slicesT;
        }

        /// <summary>
        /// Distinct filters carried by the slices, one per name.
        /// </summary>
        public List<SessionFilter> GetFiltersOfSlices(List<SessionItemSlice> slices, List<SessionFilter> filters = null){
            return GetFilters (GetFiltersByNameOfSlices (slices), filters); 
        }

        public List<SessionFilter> GetFiltersOfSlices<T>(List<T> slices, List<SessionFilter> filters = null) where T:SessionItemSlice
        {
            return GetFilters (GetFiltersByNameOfSlices (slices), filters); 
        }

        /// <summary>
        /// The first filter met with a given name wins.
        /// </summary>
        public Dictionary<string, SessionFilter> GetFiltersByNameOfSlices(List<SessionItemSlice> slices, Dictionary<string, SessionFilter> filtersByName = null){
            if (filtersByName == null) {
                filtersByName = new Dictionary<string, SessionFilter> ();
            }

            if (slices == null) {
                return filtersByName;
            }

            foreach (var slice in slices) {
                var sliceFilters = slice.Filters;
                foreach (var filter in sliceFilters) {
                    if (filtersByName.ContainsKey (filter.Name)) {
                        continue;
                    }

                    filtersByName [filter.Name] = filter;
                }
            }

            return filtersByName;
        }

        public Dictionary<string, SessionFilter> GetFiltersByNameOfSlices<T>(List<T> slices, Dictionary<string, SessionFilter> filtersByName = null) where T:SessionItemSlice
        {
            if (filtersByName == null) {
                filtersByName = new Dictionary<string, SessionFilter> ();
            }

            if (slices == null) {
                return filtersByName;
            }

            foreach (var slice in slices) {
                var sliceFilters = slice.Filters;
                foreach (var filter in sliceFilters) {
                    if (filtersByName.ContainsKey (filter.Name)) {
                        continue;
                    }

                    filtersByName [filter.Name] = filter;
                }
            }

            return filtersByName;
        }

        /// <summary>
        /// A new list of the slices whose own Filters list contains this filter.
        /// </summary>
        public List<SessionItemSlice> FilterSlices (List<SessionItemSlice> slices, SessionFilter filter)
        {
            var newSlices = new List<SessionItemSlice> ();
            foreach (var slice in slices) {
                if (slice.Filters.Contains (filter)) {
                    newSlices.Add (slice);
                }
            }

            return newSlices;
        }

        public List<T> FilterSlices<T> (List<T> slices, SessionFilter filter) where T:SessionItemSlice
        {
            var newSlices = new List<T> ();
            foreach (var slice in slices) {
                if (slice.Filters.Contains (filter)) {
                    newSlices.Add (slice);
                }
            }

            return newSlices;
        }

        /// <summary>
        /// With no array given, copies all of the session's slices.
        /// </summary>
        public List<SessionItemSlice> GetSlices(SessionItemSlice [] slicesArray = null, List<SessionItemSlice> slices = null)
        {
            if (slices == null) {
                slices = new List<SessionItemSlice>();
            }

            if (slicesArray == null) {
                slicesArray = mSlices;
            }

            foreach (var slice in slicesArray) {
                slices.Add(slice);
            }

            return slices;
        }

        /// <summary>
        /// With no array given, copies only the session's slices of type T.
        /// </summary>
        public List<T> GetSlices<T>(T [] slicesArray = null, List<T> slices = null) where T:SessionItemSlice
        {
            if (slices == null) {
                slices = new List<T>();
            }

            if (slicesArray == null) {
                foreach (var slice in mSlices) {
                    if (slice is T) {
                        slices.Add((T)slice);
                    }
                }

                return slices;
            }

            foreach (var slice in slicesArray) {
                slices.Add(slice);
            }

            return slices;
        }

        /// <summary>
        /// Appends the dictionary's slices to the list.
        /// </summary>
        public List<SessionItemSlice> GetSlices (Dictionary<string, SessionItemSlice> slicesByName, List<SessionItemSlice> slices = null)
        {
            if (slices == null) {
                slices = new List<SessionItemSlice>();
            }

            if (slicesByName == null) {
                return slices;
            }

            foreach (var slice in slicesByName) {
                slices.Add (slice.Value);
            }

            return slices;
        }

        public List<T> GetSlices<T> (Dictionary<string, T> slicesByName, List<T> slices = null) where T:SessionItemSlice
        {
            if (slices == null) {
                slices = new List<T>();
            }

            if (slicesByName == null) {
                return slices;
            }

            foreach (var slice in slicesByName) {
                slices.Add (slice.Value);
            }

            return slices;
        }

        /// <summary>
        /// Drops slices whose Name repeats; with no duplicates the input list itself is returned
        /// instead of the output list.
        /// </summary>
        public List<SessionItemSlice> GetSlicesSingle (List<SessionItemSlice> slices, List<SessionItemSlice> slicesSingle = null)
        {
            if (slicesSingle == null) {
                slicesSingle = new List<SessionItemSlice>();
            }

            if (slices == null) {
                return slicesSingle;
            }

            var slicesByName = GetSlicesByName (slices);
            if (slicesByName.Count == slices.Count) {
                return slices;
            }

            foreach (var slice in slicesByName) {
                slicesSingle.Add (slice.Value);
            }

            return slicesSingle;
        }

        public List<T> GetSlicesSingle<T> (List<T> slices, List<T> slicesSingle = null) where T:SessionItemSlice
        {
            if (slicesSingle == null) {
                slicesSingle = new List<T>();
            }

            if (slices == null) {
                return slicesSingle;
            }

            var slicesByName = GetSlicesByName (slices);
            if (slicesByName.Count == slices.Count) {
                return slices;
            }

            foreach (var slice in slicesByName) {
                slicesSingle.Add (slice.Value);
            }

            return slicesSingle;
        }

        /// <summary>
        /// Keyed by slice Name; the first slice with a name wins.
        /// </summary>
        public Dictionary<string, SessionItemSlice> GetSlicesByName (List<SessionItemSlice> slices, Dictionary<string, SessionItemSlice> slicesByName = null)
        {
            if (slicesByName == null) {
                slicesByName = new Dictionary<string, SessionItemSlice> ();
            }

            if (slices == null) {
                return slicesByName;
            }

            foreach (var slice in slices) {
                if (slicesByName.ContainsKey (slice.Name)) {
                    continue;
                }

                slicesByName [slice.Name] = slice;
            }

            return slicesByName;
        }

        public Dictionary<string, T> GetSlicesByName<T> (List<T> slices, Dictionary<string, T> slicesByName = null) where T:SessionItemSlice
        {
            if (slicesByName == null) {
                slicesByName = new Dictionary<string, T> ();
            }

            if (slices == null) {
                return slicesByName;
            }

            foreach (var slice in slices) {
                if (slicesByName.ContainsKey (slice.Name)) {
                    continue;
                }

                slicesByName [slice.Name] = (T)slice;
            }

            return slicesByName;
        }

        /// <summary>
        /// Name map of the filter's item-creating slices; empty for a null filter.
        /// </summary>
        public Dictionary<string, SessionItemSlice> GetFilterSlicesByName(SessionFilter filter) {
            if (filter == null) {
                return new Dictionary<string, SessionItemSlice>();
            }

            var slices = GetFilterSlices (filter);
            if (slices.Count <= 0) {
                return new Dictionary<string, SessionItemSlice>();
            }

            return GetSlicesByName (slices);
        }

        public Dictionary<string, T> GetFilterSlicesByName<T>(SessionFilter filter) where T : SessionItemSlice
        {
            if (filter == null) {
                return new Dictionary<string, T>();
            }

            var slices = GetFilterSlices<T>(filter);
            if (slices.Count <= 0) {
                return new Dictionary<string, T>();
            }

            return GetSlicesByName(slices);
        }

        /// <summary>
        /// Same four modes as CopyItems, keyed by slice Name, returning a new list whenever
        /// deduplication or a rebuild changes anything.
        /// </summary>
        public List<SessionItemSlice> CopySlices (List<SessionItemSlice> sourceSlices, List<SessionItemSlice> slices = null, CopyOperands copyOperands = CopyOperands.Add)
        {
            if (slices == null) {
                slices = new List<SessionItemSlice> ();
            }

            bool noSource = false;
            if (sourceSlices == null) {
                noSource = true;
            } else if (sourceSlices.Count <= 0) {
                noSource = true;
            }

            if (copyOperands == CopyOperands.New)
            {
                if (noSource) {
                    return slices;
                }

                sourceSlices = GetSlicesSingle (sourceSlices);

                slices.Clear ();
                foreach (var slice in sourceSlices) {
                    slices.Add (slice);
                }
            }
            else if (copyOperands == CopyOperands.Add)
            {
                if (noSource) {
                    return slices;
                }

                foreach (var slice in sourceSlices) {
                    slices.Add (slice);
                }

                slices = GetSlicesSingle (slices);
            }
            else if (copyOperands == CopyOperands.Sub)
            {
                if (noSource) {
                    return slices;
                }

                var slicesByName = GetSlicesByName (slices);
                foreach (var slice in sourceSlices) {
                    if (slicesByName.ContainsKey (slice.Name)) {
                        slicesByName.Remove (slice.Name);
                    }
                }

                if (slices.Count != slicesByName.Count) {
                    slices = GetSlices (slicesByName);
                }
            }
            else if (copyOperands == CopyOperands.Filter)
            {
                if (noSource) {
                    slices.Clear ();
                    return slices;
                }

                var slicesByName = GetSlicesByName (slices);
                var sourceSlicesByName = GetSlicesByName (sourceSlices);
                foreach (var slice in slices) {
                    if (!sourceSlicesByName.ContainsKey (slice.Name)) {
                        slicesByName.Remove (slice.Name);
                    }
                }

                if (slices.Count != slicesByName.Count) {
                    slices = GetSlices (slicesByName);
                }
            }

            return slices;
        }

        public List<T> CopySlices<T> (List<T> sourceSlices, List<T> slices = null, CopyOperands copyOperands = CopyOperands.Add) where T:SessionItemSlice
        {
            if (slices == null) {
                slices = new List<T> ();
            }

            bool noSource = false;
            if (sourceSlices == null) {
                noSource = true;
            } else if (sourceSlices.Count <= 0) {
                noSource = true;
            }

            if (copyOperands == CopyOperands.New)
            {
                if (noSource) {
                    return slices;
                }

                sourceSlices = GetSlicesSingle<T> (sourceSlices);

                slices.Clear ();
                foreach (var slice in sourceSlices) {
                    slices.Add (slice);
                }
            }
            else if (copyOperands == CopyOperands.Add)
            {
                if (noSource) {
                    return slices;
                }

                foreach (var slice in sourceSlices) {
                    slices.Add (slice);
                }

                slices = GetSlicesSingle<T> (slices);
            }
            else if (copyOperands == CopyOperands.Sub)
            {
                if (noSource) {
                    return slices;
                }

                var slicesByName = GetSlicesByName<T> (slices);
                foreach (var slice in sourceSlices) {
                    if (slicesByName.ContainsKey (slice.Name)) {
                        slicesByName.Remove (slice.Name);
                    }
                }

                if (slices.Count != slicesByName.Count) {
                    slices = GetSlices (slicesByName);
                }
            }
            else if (copyOperands == CopyOperands.Filter)
            {
                if (noSource) {
                    slices.Clear ();
                    return slices;
                }

                var slicesByName = GetSlicesByName (slices);
                var sourceSlicesByName = GetSlicesByName (sourceSlices);
                foreach (var slice in slices) {
                    if (!sourceSlicesByName.ContainsKey (slice.Name)) {
                        slicesByName.Remove (slice.Name);
                    }
                }

                if (slices.Count != slicesByName.Count) {
                    slices = GetSlices (slicesByName);
                }
            }

            return slices;
        }

        /// <summary>
        /// Same rules as FilterItems, applied to the filter's item-creating slices.
        /// </summary>
        public List<SessionItemSlice> FilterSlices (SessionFilter filter, List<SessionItemSlice> sourceSlices = null, List<SessionItemSlice> slices = null, FilterOperands filterOperands = FilterOperands.Inclusive)
        {
            if (slices == null) {
                slices = new List<SessionItemSlice> ();
            }

            if (filterOperands == FilterOperands.New) {
                if (filter == null) {
                    return slices;
                }

                if (sourceSlices == null) {
                    return CopySlices (GetFilterSlices (filter), slices, CopyOperands.New);
                }

                slices.Clear ();
                var filterSlicesByName = GetFilterSlicesByName (filter);
                foreach (var slice in sourceSlices) {
                    if (filterSlicesByName.ContainsKey (slice.Name)) {
                        slices.Add (slice);
                    }
                }
            } else if (filterOperands == FilterOperands.Inclusive) {
                if (filter == null) {
                    return slices;
                }

                if (sourceSlices == null) {
                    return CopySlices (GetFilterSlices (filter), slices, CopyOperands.Add);
                }

                var slicesByName = GetSlicesByName (slices);
                var filterSlicesByName = GetFilterSlicesByName (filter);
                foreach (var slice in sourceSlices) {
                    if (filterSlicesByName.ContainsKey (slice.Name) && !slicesByName.ContainsKey (slice.Name)) {
                        slices.Add (slice);
                        slicesByName [slice.Name] = slice;
                    }
                }
            } else if (filterOperands == FilterOperands.Exclusive) {
                if (filter == null) {
                    return slices;
                }

                if (sourceSlices == null) {
                    return CopySlices (GetFilterSlices (filter), slices, CopyOperands.Sub);
                }

                var slicesByName = GetSlicesByName (slices);
                var filterSlicesByName = GetFilterSlicesByName (filter);
                foreach (var slice in sourceSlices) {
                    if (!filterSlicesByName.ContainsKey (slice.Name) && !slicesByName.ContainsKey (slice.Name)) {
                        slices.Add (slice);
                        slicesByName [slice.Name] = slice;
                    }
                }
            }

            return slices;
        }

        public List<T> FilterSlices<T> (SessionFilter filter, List<T> sourceSlices = null, List<T> slices = null, FilterOperands filterOperands = FilterOperands.Inclusive) where T:SessionItemSlice
        {
            if (slices == null) {
                slices = new List<T> ();
            }

            if (filterOperands == FilterOperands.New) {
                if (filter == null) {
                    return slices;
                }

                if (sourceSlices == null) {
                    return CopySlices (GetFilterSlices<T> (filter), slices, CopyOperands.New);
                }

                slices.Clear ();
                var filterSlicesByName = GetFilterSlicesByName<T> (filter);
                foreach (var slice in sourceSlices) {
                    if (filterSlicesByName.ContainsKey (slice.Name)) {
                        slices.Add (slice);
                    }
                }
            } else if (filterOperands == FilterOperands.Inclusive) {
                if (filter == null) {
                    return slices;
                }

                if (sourceSlices == null) {
                    return CopySlices (GetFilterSlices<T> (filter), slices, CopyOperands.Add);
                }

                var slicesByName = GetSlicesByName (slices);
                var filterSlicesByName = GetFilterSlicesByName<T> (filter);
                foreach (var slice in sourceSlices) {
                    if (filterSlicesByName.ContainsKey (slice.Name) && !slicesByName.ContainsKey (slice.Name)) {
                        slices.Add (slice);
                        slicesByName [slice.Name] = slice;
                    }
                }
            } else if (filterOperands == FilterOperands.Exclusive) {
                if (filter == null) {
                    return slices;
                }

                if (sourceSlices == null) {
                    return CopySlices (GetFilterSlices<T> (filter), slices, CopyOperands.Sub);
                }

                var slicesByName = GetSlicesByName (slices);
                var filterSlicesByName = GetFilterSlicesByName<T> (filter);
                foreach (var slice in sourceSlices) {
                    if (!filterSlicesByName.ContainsKey (slice.Name) && !slicesByName.ContainsKey (slice.Name)) {
                        slices.Add (slice);
                        slicesByName [slice.Name] = slice;
                    }
                }
            }

            return slices;
        }

        /// <summary>
        /// This version does not check IsCreatingItem; the generic one skips slices that cannot
        /// create items.
        /// </summary>
        public List<SessionItemSlice> FilterSlicesByRect(List<SessionItemSlice> slices, Rect rect, float overlappingMin)
        {
            var returnItems = new List<SessionItemSlice> ();
            foreach (SessionItemSlice slice in slices) {
                float overlapping = Toolkit.RectOverlapping (slice.Rect, rect);
                if (overlapping >= overlappingMin) {
                    returnItems.Add (slice);
                }
            }

            return returnItems;
        }

        public List<T> FilterSlicesByRect<T>(List<T> slices, Rect rect, float overlappingMin) where T:SessionItemSlice
        {
            var returnItems = new List<T> ();
            foreach (T slice in slices) {
                if (!slice.IsCreatingItem) {
                    continue;
                }

                float overlapping = Toolkit.RectOverlapping (slice.Rect, rect);
                if (overlapping >= overlappingMin) {
                    returnItems.Add (slice);
                }
            }

            return returnItems;
        }

        /// <summary>
        /// The first slice per ID wins; a null dictionary is replaced by a new one.
        /// </summary>
        public Dictionary<int, SessionItemSlice> GetSlicesByID(List<SessionItemSlice> slices, Dictionary<int, SessionItemSlice> slicesByID)
        {
            if (slicesByID == null) {
                slicesByID = new Dictionary<int, SessionItemSlice>();
            }

            if (slices == null) {
                return slicesByID;
            }

            foreach (var slice in slices) {
                if (slicesByID.ContainsKey(slice.ID)) {
                    continue;
                }

                slicesByID[slice.ID] = slice;
            }

            return slicesByID;
        }

        public Dictionary<int, T> GetSlicesByID<T>(List<T> slices, Dictionary<int, T> slicesByID) where T:SessionItemSlice
        {
            if (slicesByID == null) {
                slicesByID = new Dictionary<int, T>();
            }

            if (slices == null) {
                return slicesByID;
            }

            foreach (var slice in slices) {
                if (slicesByID.ContainsKey(slice.ID)) {
                    continue;
                }

                slicesByID[slice.ID] = slice;
            }

            return slicesByID;
        }
        #endregion

        #region Interaction
        /// <summary>
        /// Keeps an already set holder; otherwise takes the first ColliderInteractorHolder under
        /// the session, and GetComponentInChildren without arguments ignores inactive children.
        /// </summary>
        private void LoadInteraction()
        {
            if (mInteractorsHolder == null)
            {
                mInteractorsHolder = GetComponentInChildren<ColliderInteractorHolder>();
            }
        }

        private void StartInteraction()
        {
        }

        private void InactivateInteraction()
        {
        }

        private void ActivateInteraction()
        {
        }

        private void UpdateInteraction()
        {
        }

        /// <summary>
        /// Moves the interactor onto the holder's interactive layer, but only when the mask names
        /// exactly one layer; with several layers the layer is left alone. E.g. mask 256 = 1
        /// &lt;&lt; 8 puts the interactor on layer 8.
        /// </summary>
        public void SetupInteractor(SessionItemInteractor interactor)
        {
            if (InteractorsHolder == null) {
                return;
            }

            int iLayersMask = (int)InteractorsHolder.InteractiveLayerMask;
            if (Mathf.IsPowerOfTwo(iLayersMask) == true)
            {
                for (int i = 0; i < 32; i++)
                {
                    // Finds the index of the single set bit, which is the layer number.
                    if ((1 << i & iLayersMask) != 0)
                    {
                        interactor.gameObject.layer = i;
                        break;
                    }
                }
            }
        }
        #endregion

        #region Places
        /// <summary>
        /// First SessionPlace in the named filter, or null.
        /// </summary>
        public SessionPlace GetPlace(string filterName)
        {
            return GetFilterItem<SessionPlace>(GetFilter(filterName));
        }

        /// <summary>
        /// Places whose (counting) filter the item carries.
        /// </summary>
        public List<SessionPlace> GetPlacesOfItem(SessionItem item, bool isForCounting = false, List<SessionPlace> places = null)
        {
            return GetFilterItems<SessionPlace>(GetFiltersOfPlaces(item, isForCounting), places);
        }

        /// <summary>
        /// Notifies only on a change; switching to null is a change too and is announced.
        /// </summary>
        public void SetPlaceInPlay(SessionPlace place)
        {
            if (mInPlayPlace == place) {
                return;
            }

            mInPlayPlace = place;

            OnSessionHasNewPlaceInThePlay();
        }

        /// <summary>
        /// Follows the Next chain from placeFrom. Reaching placeTo returns true with steps =
        /// distance and placeNext = placeFrom.Next; the chain ending or returning to placeFrom
        /// returns false. The same place gives true with 0 steps and placeNext = placeTo. E.g.
        /// chain A, B, C from A to C gives steps 2 and placeNext B.
        /// </summary>
        public bool GetPathToPlace(SessionPlace placeFrom, SessionPlace placeTo, out SessionPlace placeNext, out int steps)
        {
            steps = 0;
            placeNext = null;

            if (placeFrom == null) {
                return false;
            }

            if (placeFrom == placeTo)
            {
                placeNext = placeTo;
                return true;
            }

            var placeNow = placeFrom;
            while (true)
            {
                placeNow = placeNow.Next;
                steps++;

                // This check comes before the null check, so a null placeTo matches the end of the
                // chain and returns true.
                if (placeNow == placeTo)
                {
                    placeNext = placeFrom.Next;
                    return true;
                }

                if (placeNow == null || placeNow == placeFrom)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Derived sessions change the rule by overriding OnGettingNextPlace.
        /// </summary>
        public SessionPlace GetNextPlace(SessionPlace placeCurrent)
        {
            return OnGettingNextPlace(placeCurrent);
        }

        /// <summary>
        /// Default: the first place in the filter named by the current place's FilterNext, or null.
        /// </summary>
        protected virtual SessionPlace OnGettingNextPlace(SessionPlace placeCurrent)
        {
            if (placeCurrent == null) {
                return null;
            }

            var nextPlaces = GetFilterItems<SessionPlace>(GetFilter(placeCurrent.FilterNext));
            if (nextPlaces.Count <= 0) {
                return null;
            }

            return nextPlaces[0];
        }
        #endregion

        #region Levels
        /// <summary>
        /// Builds the play order: resets all level state, picks a level order (by name or at
        /// random) and instantiates it, groups chunks by Order, shuffles each group keeping at most
        /// one exclusive chunk, places each chunk's level instances into order slots, then shuffles
        /// within each slot and flattens the slots into mLevelsInOrder. The start index is the
        /// level named LevelName, else 0.
        /// </summary>
        private void BuildLevels()
        {
            mLevelOrder = null;
            mLevelsInOrder = null;
            mLevelsByName.Clear();
            mLevelIndexByName.Clear();

            loopIndexOfLevelsInOrder = -1;

            mLevelIndex = -1;
            mLastLevelName = null;

            if (!HasLevels) {
                return;
            }

            // Needs a LevelSource from PersistenceGlobals; without one nothing is built.
            if (LevelSource == null) {
                return;
            }

            if (LevelOrderRandomList == null) {
                LevelOrderRandomList = Scene.GeneralRandomList;
            }
            if (DealingRandomList == null) {
                DealingRandomList = Scene.GeneralRandomList;
            }
            if (VisualRandomList == null) {
                VisualRandomList = Scene.GeneralRandomList;
            }

            var levelOrders = LevelSource.LevelOrders;
            if (levelOrders.Length <= 0) {
                return;
            }

            // An empty LevelOrderName draws a random order; a named lookup compares each order's
            // Name, or its GameObject name when Name is empty, and the first match wins.
            if (string.IsNullOrEmpty(LevelOrderName)) {
                mLevelOrder = LevelOrderRandomList.Range(levelOrders, null);
            } else {
                foreach (var levelOrder in LevelSource.LevelOrders) {
                    if (!string.IsNullOrEmpty(levelOrder.Name)) {
                        if (levelOrder.Name != LevelOrderName) {
                            continue;
                        }
                    } else if (levelOrder.name != LevelOrderName) {
                        continue;
                    }

                    mLevelOrder = levelOrder;
                    break;
                }
            }

            if (mLevelOrder == null) {
                return;
            }

            // Later steps work on this instance, parented to the session.
            mLevelOrder = Toolkit.InstantiateAndLoad<SessionLevelOrder> (mLevelOrder, transform);

            // Groups keyed by chunk Order; final placement is decided by each chunk's Order and
            // range below, not by the order of these groups.
            var chunkListsByOrder = new Dictionary<int, List<SessionLevelChunk>>();
            foreach (var chunk in mLevelOrder.Chunks) {
                CollectChunks(chunkListsByOrder, chunk);
            }

            var selChunks = new List<SessionLevelChunk>();
            for (var iListsOfChunks = chunkListsByOrder.GetEnumerator(); iListsOfChunks.MoveNext(); )
            {
            	var listOfChunksEntry = iListsOfChunks.Current;
                var chunks = listOfChunksEntry.Value;

                // Shuffling before the exclusive check makes the surviving exclusive chunk of each
                // group a random one.
                Toolkit.ShuffleList(chunks, 3, LevelOrderRandomList);

                bool existingExlusiveChunkInOrder = false;
                for (var iChunks = chunks.GetEnumerator(); iChunks.MoveNext(); )
                {
                	var chunk = iChunks.Current;
                    // Only the first exclusive chunk after the shuffle is kept per Order;
                    // non-exclusive chunks are all kept.
                    if (chunk.IsExclusiveInOrder)
                    {
                        if (existingExlusiveChunkInOrder) {
                            continue;
                        }

                        existingExlusiveChunkInOrder = true;
                    }

                    selChunks.Add(chunk);
                }
            }

            int numberOfLevels = 0;
            // One slot for each order value from 0 to OrderMax.
            var levelListsByOrder = new List<SessionLevel>[mLevelOrder.OrderMax + 1];
            for (var iSelChunk = selChunks.GetEnumerator(); iSelChunk.MoveNext(); )
            {
            	var selChunk = iSelChunk.Current;
                int order = selChunk.Order;
                // Chunks starting beyond OrderMax are dropped.
                if (order > mLevelOrder.OrderMax) {
                    continue;
                }

                // The chunk spreads over slots Order to Order + OrderRange - 1, clamped to
                // OrderMax and never below Order: Order 2 with OrderRange 3 covers slots 2 to 4.
                int orderRange = selChunk.Order + selChunk.OrderRange - 1;
                if (orderRange > mLevelOrder.OrderMax) {
                    orderRange = mLevelOrder.OrderMax;
                } else if (orderRange < order) {
                    orderRange = order;
                }

                // Ordered chunks fill consecutive slots from a randomly drawn start. E.g. Order 2,
                // range end 6 and 3 levels give furtherOrder 3, so the start comes from
                // LevelOrderRandomList.Range(2, 4) and the levels fill three slots from there.
                if (selChunk.AreLevelsInOrder)
                {
                    int furtherOrder = orderRange - selChunk.Levels.Length;
                    if (furtherOrder < order) {
                        furtherOrder = order;
                    }

                    if (furtherOrder > order) {
                        order = LevelOrderRandomList.Range(order, furtherOrder+1);
                    }

                    orderRange = order;
                }

                for (int i = 0; i < selChunk.Levels.Length; i++)
                {
                    var level = selChunk.Levels[i];
                    if (level == null) {
                        continue;
                    }

                    var levelInstance = Toolkit.InstantiateAndLoad<SessionLevel>(level, transform);
                    if (string.IsNullOrEmpty(levelInstance.Name)) {
                        levelInstance.Name = level.name;
                    }

                    // Unordered chunks place each level in a random slot of their range; ordered
                    // chunks have orderRange equal to order, so the slot is fixed.
                    var randomOrder = (orderRange > order) ? LevelOrderRandomList.Range(order, orderRange+1) : order;
                    var levelList = levelListsByOrder[randomOrder];
                    if (levelList == null) {
                        levelList = new List<SessionLevel>();
                        levelListsByOrder[randomOrder] = levelList;
                    }

                    levelList.Add(levelInstance);
                    numberOfLevels++;

                    // Level instances stay inactive until something activates them.
                    levelInstance.gameObject.SetActive(false);

                    if (selChunk.AreLevelsInOrder)
                    {
                        // An ordered chunk stops once the next slot would pass OrderMax; its
                        // remaining levels are not instantiated.
                        order++;
                        if (order > mLevelOrder.OrderMax) {
                            break;
                        }

                        orderRange = order;
                    }
                }
            }

            mLevelIndex = -1;
            mLevelsInOrder = new SessionLevel[numberOfLevels];
            numberOfLevels = 0;
            loopIndexOfLevelsInOrder = -1;
            // Flattening: slots in ascending order, with the levels inside each slot shuffled.
            for (int l = 0; l < levelListsByOrder.Length; l++)
            {
                var levelList = levelListsByOrder[l];
                if (levelList == null) {
                    continue;
                }

                Toolkit.ShuffleList(levelList, 3, LevelOrderRandomList);
                foreach (var level in levelList)
                {
                    if (level == null) {
                        continue;
                    }

                    // The loop index marks the first level whose slot is at or past LoopingOrder.
                    if (loopIndexOfLevelsInOrder < 0 && l >= mLevelOrder.LoopingOrder) {
                        loopIndexOfLevelsInOrder = numberOfLevels;
                    }

                    // When several levels carry LevelName, the last one sets the start index.
                    if (!string.IsNullOrEmpty(LevelName) && level.Name == LevelName) {
                        mLevelIndex = numberOfLevels;
                    }

                    int i = numberOfLevels++;
                    mLevelsInOrder[i] = level;
                    // Unnamed levels are in the order but not in the name maps; a later level with
                    // a repeated name overwrites the earlier one there.
                    if (!string.IsNullOrEmpty(level.Name)) {
                        mLevelsByName[level.Name] = level;
                        mLevelIndexByName[level.Name] = i;
                    }
                }
            }

            if (mLevelIndex < 0 && numberOfLevels > 0) {
                mLevelIndex = 0;
            }
        }

        /// <summary>
        /// Adds a chunk to its Order group unless LevelChunkName excludes it, then instantiates its
        /// MoreChunks holder under the session and recurses into the nested chunks with their Order
        /// shifted by the parent's Order. E.g. a parent at Order 3 with a child at Order 1 puts the
        /// child in group 4. An excluded chunk takes all of its nested chunks with it.
        /// </summary>
        private void CollectChunks(Dictionary<int, List<SessionLevelChunk>> chunkListsByOrder, SessionLevelChunk chunk)
        {
            if (chunkListsByOrder == null || chunk == null) {
                return;
            }

            List<SessionLevelChunk> chunkList = null;

            if (!string.IsNullOrEmpty(LevelChunkName) && !string.IsNullOrEmpty(chunk.Name) && chunk.Name != LevelChunkName) {
                return;
            }

            if (!chunkListsByOrder.TryGetValue(chunk.Order, out chunkList)) {
                chunkList = new List<SessionLevelChunk>();
                chunkListsByOrder[chunk.Order] = chunkList;
            }

            chunkList.Add(chunk);

            if (chunk.MoreChunks != null) {
                // The field is replaced by the instance, so the shifted Orders below are made on
                // the copy.
                chunk.MoreChunks = Toolkit.Instantiate<SessionLevelChunkHolder>(chunk.MoreChunks, transform);
                foreach (var childChunk in chunk.MoreChunks.Chunks) {
                    childChunk.Order += chunk.Order;
                    CollectChunks(chunkListsByOrder, childChunk);
                }
            }
        }

        /// <summary>
        /// Applies the global snapshot after BuildLevels and RefreshSnapshot have run: each level's
        /// saved State, the last level name, and the current level, which replaces the start index
        /// from BuildLevels when it names a known level.
        /// </summary>
        private void LoadLevels()
        {
            if (!HasLevels) {
                return;
            }

            if (mLevelsInOrder == null) {
                return;
            }

            if (GlobalSnapshot != null)
            {
                foreach (var level in mLevelsInOrder) {
                    if (level == null) {
                        continue;
                    }

                    var item = GlobalSnapshot.Item(level.Name);
                    var sv1 = item.Value("State");

                    // MakeSnapshotOnLevels saves States as ints, which are cast back here.
                    level.State = (SessionLevel.States)sv1.Get(0);
                }

                // "$Common$" is the snapshot item holding session-wide level data, the same key
                // MakeSnapshotOnLevels writes to.
                var item2 = GlobalSnapshot.Item("$Common$");
                var sv2 = item2.Value("LastLevel");

                mLastLevelName = sv2.Get((string)null);

                var item3 = GlobalSnapshot.Item("$Common$");
                var sv3 = item3.Value("CurrentLevel");

                var currentLevelName = sv3.Get((string)null);
                if (!string.IsNullOrEmpty(currentLevelName))
                {
                    var level = GetLevel(currentLevelName);
                    if (level != null) {
                        // The index is set directly, so the last level is not updated as it would
                        // be through the Level setter.
                        mLevelIndex = GetLevelIndex(level);
                    }
                }
            }
        }

        private void StartLevels()
        {
        }

        /// <summary>
        /// An empty name gives the current level; otherwise the name map is tried first, then a
        /// scan of the order.
        /// </summary>
        public SessionLevel GetLevel(string levelName)
        {
            if (string.IsNullOrEmpty(levelName)) {
                return Level;
            }

            SessionLevel level = null;
            if (mLevelsByName.TryGetValue(levelName, out level)) {
                return level;
            }

            foreach (var level1 in mLevelsInOrder) {
                if (level1 == null) {
                    continue;
                }

                if (string.IsNullOrEmpty(level1.Name)) {
                    continue;
                }

                if (levelName == level1.Name) {
                    return level1;
                }
            }

            return null;
        }

        /// <summary>
        /// A negative index gives the current level; an index past the end gives null.
        /// </summary>
        public SessionLevel GetLevel(int levelIndex = -1)
        {
            if (levelIndex < 0) {
                return Level;
            }

            if (levelIndex >= mLevelsInOrder.Length || mLevelsInOrder.Length <= 0) {
                return null;
            }

            return mLevelsInOrder[levelIndex];
        }

        /// <summary>
        /// Null gives the current index. Looks up by name first, then by reference, returning -1
        /// when the level is not in the order; with duplicate names the name map points at the
        /// later level.
        /// </summary>
        public int GetLevelIndex(SessionLevel level = null)
        {
            if (level == null) {
                return mLevelIndex;
            }

            int i;
            if (!string.IsNullOrEmpty(level.Name) && mLevelIndexByName.TryGetValue(level.Name, out i)) {
                return i;
            }

            for (i = 0; i < mLevelsInOrder.Length; i++) {
                if (mLevelsInOrder[i] == level) {
                    return i;
                }
            }

            return -1;
        }

        public int GetLevelNumberInOrder()
        {
            return mLevelsInOrder.Length;
        }

        public SessionLevel GetLastLevel()
        {
            return GetLevel(mLastLevelName);
        }

        public void ClearLastLevel()
        {
            mLastLevelName = null;
        }

        /// <summary>
        /// Null means record the current level; with no current level the last level is cleared.
        /// </summary>
        public void SetLastLevel(SessionLevel lastLevel = null)
        {
            if (lastLevel == null) {
                lastLevel = Level;
            }

            if (lastLevel == null) {
                mLastLevelName = null;
            } else {
                mLastLevelName = lastLevel.Name;
            }
        }

        /// <summary>
        /// The counterpart of LoadLevels: writes the last and current level names under "$Common$",
        /// with an empty string when there is no current level, and each level's State as an int
        /// under the level's name.
        /// </summary>
        private void MakeSnapshotOnLevels()
        {
            if (GlobalSnapshot == null || mLevelsInOrder == null) {
                return;
            }

            var item = GlobalSnapshot.Item("$Common$");
            var sv = item.Value("LastLevel");
            sv.Set(mLastLevelName);

            var item2 = GlobalSnapshot.Item("$Common$");
            var sv2 = item2.Value("CurrentLevel");
            if (Level != null) {
                sv2.Set(Level.Name);
            } else {
                sv2.Set(string.Empty);
            }

            if (mLevelsInOrder != null) {
                foreach (var level in mLevelsInOrder) {
                    if (level == null) {
                        continue;
                    }

                    var item3 = GlobalSnapshot.Item(level.Name);
                    var sv3 = item3.Value("State");
                    sv3.Set ((int)level.State);
                }
            }
        }
        #endregion

        #region Tools
        /// <summary>
        /// Separator between a filter's base name and the rest, used by GetFiltersByBaseName.
        /// </summary>
        public static string FilterTag = ".";

        /// <summary>
        /// First automatic filter ID; explicit IDs passed to AddFilter must be smaller.
        /// </summary>
        private static int uniqueFilterIDIndexFirst = 1000000;
        #endregion
    }
}
