/*
 * Describes high-score tables in an all-time scope and a daily scope, the users ranked on them and
 * the local user's own entry. As written, the availability, support and connection checks return
 * false and the user and table getters return null. As a result, SetTable and SetUser stop at
 * their guard, and rank queries return no user. HighscoreManagerUser holds one row and uses -1 for
 * an unknown rank or score.
 */
using UnityEngine;
using System.Collections.Generic;
using Union.Common;

namespace Union.Services
{
  public class HighScores_cs { }
  public class HighScores_cs_Result { }

  public class HighscoreManagerUser {
    public string Name;
    public int Rank = -1;
    public int Score = -1;
    public Texture2D PicTexture;

    public string ScoreText;

    public string Table;
    public string Scope; // as Global: AllTime; Daily

    /// <summary>
    /// Puts every field back to the defaults the initializers give a new instance, so a cleared
    /// object reads like a fresh one.
    /// </summary>
    public void Clear() {
      Name = null;
      PicTexture = null;

      Rank = -1;
      Score = -1;
      ScoreText = null;

      Table = null;
      Scope = null;
    }
  }

  public class HighscoreManager : MonoBehaviour
  {
    public static string Tag = "HighscoreManager";

    /// <summary>
    /// The two scope names, AllTime for global and Daily for daily, match the Scope values noted on
    /// HighscoreManagerUser.
    /// </summary>
    public static string ScopeNameForGlobal = "AllTime";
    public static string ScopeNameForDaily = "Daily";

    public HighscoreListener Listener;

    public bool IsServerClosed = false;

    public string SelectedScope;

    public static bool IsHighscoreSupported
    {
      get
      {
        return false;
      }
    }

    public HighScores_cs HighscoreAPI
    {
      get
      {
        return null;
      }
    }

    /// <summary>
    /// Result codes grouped by stage: manager, server, table, user score, score sending and
    /// processing; None is the default zero value.
    /// </summary>
    public enum Results
    {
      None,

      ManagerIsLoaded,

      ServerIsClosed, // when is not accessed for any reasons

      TableIsCreated,
      TableIsDeleted,
      TableCantCreated,
      TableIsReseted,
      TableIsLoaded,
      TableIsEmptyOrNotFound,
      TableIsNotAvailable,

      UserScoreIsLoaded,
      UserScoreIsNotFound,
      UserScoreIsNotAvailable,

      /// <summary>
      /// Each SendUserScoreIsCanceledBy value names the reason a score send was refused; the ready
      /// and not-available outcomes follow.
      /// </summary>
      SendUserScoreIsCanceledByNotGreaterThanSubmited,
      SendUserScoreIsCanceledByUnknownTable,
      SendUserScoreIsCanceledByNameIsTooLong,
      SendUserScoreIsCanceledByNameIsOffensive,
      SendUserScoreIsCanceledByNameIsAlreadyUsedSoCantBeRegistered,
      SendUserScoreIsReadyByNewRegister,
      SendUserScoreIsReady,
      SendUserScoreIsNotAvailable,

      ProcessingIsStarted,
      ProcessingIsGotEstimatedRecord,
      ProcessingIsFinished,
      ProcessingIsFailed
    };

    public float ProcessingTimeout = 30f;

    public bool xLogging = false;
    public float xTimeLag = 0.0f;

    //##################################################
    //      Variables
    //##################################################

    //-- Temp
    public bool IsHighscoreAvailable
    {
      get
      {
        return false;
      }
    }
    public bool IsProcessing
    {
      get
      {
        return false;
      }
    }

    public int UsersMaxNumber
    {
      get
      {
        return 0;
      }
    }
    public HighscoreManagerUser[] GlobalUsers
    {
      get
      {
        return null;
      }
    }
    public HighscoreManagerUser[] DailyUsers
    {
      get
      {
        return null;
      }
    }
    public HighscoreManagerUser LocalUserAsGlobal
    {
      get
      {
        return null;
      }
    }
    public HighscoreManagerUser LocalUserAsDaily
    {
      get
      {
        return null;
      }
    }

    //##################################################
    //      Properties
    //##################################################

    //-- User

    public string UserNameRegistered
    {
      get
      {
        return null;
      }
    }

    public bool IsInternetConnection
    {
      get
      {
        return false;
      }
    }

    //##################################################
    //      Functions
    //##################################################
    //-- Public Functions

    public void InitAndLoad()
    {
      // Writes only a log line, and only when xLogging is on, which it is not by default.
      if (xLogging)
        Debug.Log("HIGHSCORE: InitAndLoad(): The Union_Highscore defined is missing!");
    }

    //-- - Related to ping

    public void CheckInternetConnection()
    {
    }

    public HighscoreManagerUser GetUser(string scope, string name)
    {
      // A null or empty name returns null at once; any other name also ends with the null result
      // below.
      if (string.IsNullOrEmpty(name))
        return null;

      HighscoreManagerUser result = null;

      return result;
    }

    //-- - Table

    public bool SetTable(string table)
    {
      // Check to be loaded correctly and registered
      if (!IsHighscoreAvailable)
        return false;

      // Reached only when IsHighscoreAvailable is true, which the property as written never
      // reports.
      return false;
    }

    //-- - User

    // Note score parameter to use for future
    public bool SetUser(string userName, int newScore = -1)
    {
      // Check to be loaded correctly and registered
      if (!IsHighscoreAvailable)
        return false;

      return false;
    }

    public void RefreshTableAndUser()
    {
    }

    //- -- Ranks

    public bool AreTablesValid()
    {
      return false;
    }

    public HighscoreManagerUser GetRankedUserAsGlobal(int rank)
    {
      HighscoreManagerUser result = null;

      return result;
    }

    public HighscoreManagerUser GetRankedUserAsDaily(int rank)
    {
      HighscoreManagerUser result = null;

      return result;
    }

    /// <summary>
    /// Both out values are set to -1 before returning, since C# requires out parameters to be
    /// assigned, so callers get a defined no-rank value along with the false result.
    /// </summary>
    public bool CheckUserRankOnTables(string userName, out int rankOnGlobal, out int rankOnDaily)
    {
      rankOnGlobal = -1;
      rankOnDaily = -1;

      return false;
    }

    //- -- Scores

    public bool AreUserScoresAndRanksValid()
    {
      return false;
    }

    /// <summary>
    /// Returns null, not an empty dictionary, so callers must check for null before reading ranks.
    /// </summary>
    public Dictionary<string, int> GetEstimatedRanksOnTablesIfNewScoreIsRecord()
    {
      return null;
    }

    public bool CheckUserScore()
    {
      return false;
    }

    public void SendUserScore()
    {
    }

    /// <summary>
    /// Returns false on each call; the Update below does not call it.
    /// </summary>
    public bool UpdateProcessing()
    {
      return false;
    }

    //-- Engine Functions


    public virtual void OnHighscoreHasResult(HighScores_cs_Result result, bool isLastForProcess = false)
    {
    }

    void Awake()
    {
    }

    void Start()
    {
    }

    void Update()
    {
    }
  }
}
