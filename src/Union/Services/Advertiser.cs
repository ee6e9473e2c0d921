/*
 * Holds the advertising settings and reports ad results to an AdvertiserListener. Enabling
 * requires both the local flag and the global check in Globals.Current; when not enabled, the show
 * methods report NotReady.
 */
using UnityEngine;
using Union.Common;

namespace Union.Services
{
  public class Advertiser : LoadableComponent
  {
    public AdvertiserListener Listener;
    public bool IsConsoleLog;
    public string DefaultZone;
    public bool IsTestModeOnDevices;
    public string AppIDOnIOS = string.Empty;
    public string AppIDOnAndroid = string.Empty;
    private bool mIsEnabled;

    public bool IsEnabled
    {
      get
      {
        // Both the local flag and the global check must be true.
        return mIsEnabled && Globals.Current.OnCheckingAdvertisingIsEnabled();
      }
    }

    public bool IsReadyToAdvert
    {
      get
      {
        return false;
      }
    }

    public void EnableAd()
    {
      if (mIsEnabled)
      {
        return;
      }
    }

    /// <summary>
    /// Reports NotReady to the listener, if any, when advertising is not enabled locally.
    /// </summary>
    public void ShowAd()
    {
      if (!mIsEnabled)
      {
        if (Listener != null)
        {
          Listener.OnAdvertisingEvent(ShowResults.NotReady);
        }

        return;
      }
    }

    public void ShowRewardedAd()
    {
      if (!mIsEnabled)
      {
        if (Listener != null)
        {
          Listener.OnAdvertisingEvent(ShowResults.NotReady);
        }

        return;
      }
      if (IsConsoleLog)
      {
        Debug.Log("Show rewarded ad has been started.");
      }

      // An empty zone string is normalized to null.
      if (string.IsNullOrEmpty(DefaultZone))
      {
        DefaultZone = null;
      }

      // The rewarded path ends by reporting NotReady to the listener.
      if (Listener != null)
      {
        Listener.OnAdvertisingEvent(ShowResults.NotReady);
      }
    }

    /// <summary>
    /// Loading calls EnableAd.
    /// </summary>
    protected override void OnComponentIsLoading()
    {
      base.OnComponentIsLoading();
      EnableAd();
    }

    public enum ShowResults
    {
      NotReady,
      Finished,
      Skipped,
      Failed,
    }
  }
}
