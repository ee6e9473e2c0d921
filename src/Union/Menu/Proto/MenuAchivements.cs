/*
 * An achievement entry that the achievements menu collects from its children. When refreshed it
 * shows either the collected sprite or the not-collected sprite, and it can mark itself collected
 * through that menu.
 */
using Union.Visuals;
using Union.Common;
using UnityEngine;

namespace Union.Menu.Proto
{
public class AchivementItem : MenuItem
{
  public string AchivementName;

  public AnySprite CollectedSprite;
  public AnySprite NotCollectedSprite;

  public bool IsEnabled = true;

  /// <summary>
  /// Null when the owning menu is not an AchivementsMenu.
  /// </summary>
  public AchivementsMenu Achivements {
    get {
      Menu menu = Menu;
      if (menu is AchivementsMenu) {
        return (AchivementsMenu)menu;
      }
      return null;
    }
  }

  public bool CollectIt()
  {
    return Achivements.CollectItem(this);
  }

  public virtual void OnAchivementsItemIsRefrehsed(bool isEnabled, bool isCollected)
  {
    if ( ! isEnabled) {
      gameObject.SetActive(false);
      return;
    }

    if (isCollected) {
      if (CollectedSprite != null) {
        CollectedSprite.gameObject.SetActive(true);
      }
      if (NotCollectedSprite != null) {
        NotCollectedSprite.gameObject.SetActive(false);
      }
      gameObject.SetActive(true);
    }else {
      if (CollectedSprite != null) {
        CollectedSprite.gameObject.SetActive(false);
      }
      // A not-collected item without a NotCollectedSprite is hidden entirely. When that sprite
      // exists, the item's own active state is left as it was.
      if (NotCollectedSprite != null) {
        NotCollectedSprite.gameObject.SetActive(true);
      }else {
        gameObject.SetActive(false);
      }
    }
  }

  public override void OnMenuIsLoading()
  {
    base.OnMenuIsLoading();
  }
}
}
