/*
 * Logs a size histogram of all ScUnit children, including inactive ones, measuring each unit by
 * the larger side of its alpha map. Bucket bounds come from PixelDensityForSize when it has
 * entries, or otherwise from a geometric sequence from the minimum up to the maximum, multiplied
 * each time by the step.
 */
using UnityEngine;

namespace Union.Scatter
{
  public class ScUnitStats : MonoBehaviour
  {
    public float[] PixelDensityForSize;
    public float PixelDensityStepForSize = 1.4f;
    public float PixelDensityMinForSize = 16f;
    public float PixelDensityMaxForSize = 1024f;

    public void PrintStats()
    {
      int[] unitCounts;
      float[] sizeBounds;
      int rangesNumber;
      // Explicit bounds give one more range than entries: with bounds [0, b0, b1, ..., top].
      if (PixelDensityForSize.Length > 0)
      {
        rangesNumber = PixelDensityForSize.Length + 1;
        sizeBounds = new float[rangesNumber + 1];
        unitCounts = new int[rangesNumber];
        for (int index = 0; index < unitCounts.Length; ++index)
        {
          if (index == 0)
          {
            sizeBounds[index] = 0.0f;
          }
          else
          {
            sizeBounds[index] = PixelDensityForSize[index - 1];
          }
          unitCounts[index] = 0;
        }
      }
      else
      {
        rangesNumber = 1;
        // Counts sequence values up to the maximum, so the step must be above 1 and the minimum
        // positive, or this loop does not end. With 16 and 1.4 the bounds begin 0, 16, 22.4,
        // 31.36.
        for (float density = PixelDensityMinForSize; density <= PixelDensityMaxForSize; density *= PixelDensityStepForSize)
        {
          ++rangesNumber;
        }

        unitCounts = new int[rangesNumber];
        sizeBounds = new float[rangesNumber + 1];
        float bound = PixelDensityMinForSize;
        for (int index = 0; index < rangesNumber; ++index)
        {
          if (index == 0)
          {
            sizeBounds[index] = 0.0f;
          }
          else
          {
            sizeBounds[index] = bound;
          }

          unitCounts[index] = 0;
          bound *= PixelDensityStepForSize;
        }
      }
      // The last bound is far above the maximum so that larger units still land in the final
      // range.
      sizeBounds[rangesNumber] = PixelDensityMaxForSize * 100f;
      ScUnit[] units = GetComponentsInChildren<ScUnit>(true);
      foreach (ScUnit unit in units)
      {
        float alphaMapWidth = unit.AlphaMapWidth;
        float alphaMapHeight = unit.AlphaMapHeight;
        // Units without an alpha map are skipped but still count toward units.Length in the
        // percentages.
        if (alphaMapWidth <= 0.0 && alphaMapHeight <= 0.0)
        {
          continue;
        }
        float unitSize = alphaMapWidth > alphaMapHeight ? alphaMapWidth : alphaMapHeight;
        if (unit.AlphaMapDivider > 1)
        {
          unitSize *= unit.AlphaMapDivider;
        }
        float lowerBound = sizeBounds[0];
        for (int index = 0; index < rangesNumber; ++index)
        {
          float upperBound = sizeBounds[index + 1];
          if (unitSize >= lowerBound && unitSize < upperBound)
          {
            ++unitCounts[index];
          }
          lowerBound = upperBound;
        }
      }
      Debug.Log(("Size ranges of units:" + units.Length));
      float lastBound = sizeBounds[0];
      for (int index = 0; index < rangesNumber; ++index)
      {
        float upperBound = sizeBounds[index + 1];
        int unitCount = unitCounts[index];
        // Integer percent, truncated: 3 of 7 units gives 42.
        int percent = units.Length > 0 ? unitCount * 100 / units.Length : 0;
        Debug.Log("S:" + (int)lastBound + " - " + (int)upperBound + ": " + unitCount + " > " + percent + "%");
        lastBound = upperBound;
      }
    }
  }
}
