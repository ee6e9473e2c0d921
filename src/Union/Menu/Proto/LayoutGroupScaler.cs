using UnityEngine;

namespace Union.Menu.Proto
{
/// <summary>
/// Sizes a layout group (the content of a scroll list) to the items shown in it.
/// </summary>
public class LayoutGroupScaler : MonoBehaviour
{
  public float ItemHeight = 0;

  public void RefreshScaling()
  {
    if ( ! (transform is RectTransform)) {
      return;
    }

    // Inactive children take no space, so height is the active child count times ItemHeight; for
    // example 4 active items at 120 gives 480.
    int shownItemsNumber = 0;
    for (int i = 0; i < transform.childCount; i++) {
      if (transform.GetChild(i).gameObject.activeSelf) {
        shownItemsNumber++;
      }
    }

    ((RectTransform)transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, shownItemsNumber * ItemHeight);
  }
}
}
