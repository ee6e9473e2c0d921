/*
 * Keeps the achievement items found among this menu's children in step with the current user's
 * preferences. Items are refreshed on load and again whenever the global persistence update
 * counter changes. An item is enabled only if it is switched on, has a name, has a nonzero mask
 * and is approved by OnAchivementItemIsRefreshing. CollectItem sets an item's bits in the
 * collected mask and force-saves the preferences.
 */
using Union.Visuals;
using Union.Common;
using UnityEngine;

namespace Union.Menu.Proto
{
using static Union.Common.Globals;
public class AchivementsMenu : ServiceMenu
{
  public AnySprite HomeButtonSprite;
  public LayoutGroupScaler ItemLayoutGroupScaler;
  public bool IsFirstOnCollecting;
  public GameObject FirstPlacer;

  /// <summary>
  /// Starts at 0 and holds the last persistence counter seen, so a refresh runs only when the
  /// counter moves.
  /// </summary>
  private int persistenceDataUpdateCounter;
  private AchivementItem[] tcItems;

  private void LoadItems()
  {
    tcItems = LoadChildren<AchivementItem>();
    RefreshItems();
  }

  private void UpdateItems()
  {
    if (persistenceDataUpdateCounter == PersistenceGlobals.PersistenceUpdateCounter) {
      return;
    }

    persistenceDataUpdateCounter = PersistenceGlobals.PersistenceUpdateCounter;
    RefreshItems();
  }

  protected void RefreshItems()
  {
    foreach (AchivementItem item in tcItems) {
      bool isEnabled = false;
      bool isCollected = false;
      bool isShowed = false;

      // This loop runs exactly once. Each break skips the remaining checks and leaves the item
      // disabled and not collected.
      for (;;) {
        if ( ! item.IsEnabled) {
          break;
        }

        if (string.IsNullOrEmpty(item.AchivementName)) {
          break;
        }

        PersistenceUserPrefs prefs = PersistenceGlobals.CurrentUserPrefs;

        int achivementMask = prefs.GetAchivementMask(item.AchivementName);
        if (achivementMask == 0) {
          break;
        }

        if ( ! OnAchivementItemIsRefreshing(item, achivementMask)) {
          break;
        }

        isEnabled = true;

        // For example, an item mask of 4 against a collected mask of 5 gives 4, so the item counts
        // as collected.
        isCollected = ((prefs.AchivementsMask & achivementMask) != 0);
        isShowed = ((prefs.AchivementsShownMask & achivementMask) != 0);

        // The shown mask is synced to the collected mask and marked dirty, and the save happens
        // once after the loop. isShowed keeps its value from before the sync, so a newly collected
        // item counts as unseen only during this refresh.
        if (isCollected != isShowed) {
          if (isCollected) {
            prefs.AchivementsShownMask |= achivementMask;
          }else {
            prefs.AchivementsShownMask &= ~achivementMask;
          }
          Globals.Prefs.SetDirty();
        }
        break;
      }

      // Each newly collected item is moved to the front, so later items end up ahead of earlier
      // ones. FirstPlacer is then placed before all of them.
      if (IsFirstOnCollecting && isCollected && ! isShowed) {
        item.transform.SetAsFirstSibling();
        if (FirstPlacer != null) {
          FirstPlacer.transform.SetAsFirstSibling();
        }
      }

      item.OnAchivementsItemIsRefrehsed(isEnabled, isCollected);
    }

    Globals.Prefs.Save();

    if (ItemLayoutGroupScaler != null) {
      ItemLayoutGroupScaler.RefreshScaling();
    }
  }

  /// <summary>
  /// Returns true for an item that was already collected, without saving. Returns false for a
  /// disabled item, an item without a name, or an item with a zero mask. It does not consult
  /// OnAchivementItemIsRefreshing.
  /// </summary>
  public bool CollectItem(AchivementItem item)
  {
    if ( ! item.IsEnabled) {
      return false;
    }

    if (string.IsNullOrEmpty(item.AchivementName)) {
      return false;
    }

    PersistenceUserPrefs prefs = PersistenceGlobals.CurrentUserPrefs;

    int achivementMask = prefs.GetAchivementMask(item.AchivementName);
    if (achivementMask == 0) {
      return false;
    }

    if ((prefs.AchivementsMask & achivementMask) != 0) {
      return true;
    }

    prefs.AchivementsMask |= achivementMask;
    Globals.Prefs.SaveForced();
    return true;
  }

  /// <summary>
  /// Returns the first item whose AchivementName matches, or null for an empty name.
  /// </summary>
  public AchivementItem GetItemByProduct(string name)
  {
    if (string.IsNullOrEmpty(name)) {
      return null;
    }

    foreach (AchivementItem item in tcItems) {
      if (item.AchivementName == name) {
        return item;
      }
    }

    return null;
  }

  /// <summary>
  /// Returns false by default, which leaves every item disabled unless a subclass overrides it.
  /// </summary>
  protected virtual bool OnAchivementItemIsRefreshing(AchivementItem item, int achivementMask)
  {
    return false;
  }

  protected override void OnControlIsLoading()
  {
    base.OnControlIsLoading();
    LoadItems();
  }

  protected override void OnControlIsStarting()
  {
    base.OnControlIsStarting();
  }

  protected override void OnControlIsUpdating()
  {
    base.OnControlIsUpdating();
    UpdateItems();
  }
}
}
