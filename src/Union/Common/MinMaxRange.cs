/*
 * Holds a serializable float range and turns it into values: a random pick, the midpoint, the
 * width, or a value from a supplied RandomList.
 */
using System;
using UnityEngine;
namespace Union.Common
{
  /// <summary>
  ///   MinMax Range class is useful for serialize typical float range.
  /// </summary>
  [Serializable]
  public class MinMaxRange
  {

    /// <summary>
    /// Each read draws a new value, so two reads rarely match; with RangeMin 2 and RangeMax 4, any
    /// float from 2 to 4 can come back.
    /// </summary>
    public float Value
    {
      get
      {
        return UnityEngine.Random.Range(RangeMin, RangeMax);
      }
    }

    public float Center
    {
      get
      {
        return (RangeMin + RangeMax) / 2f;
      }
    }

    public float Max
    {
      get
      {
        return RangeMax;
      }
    }

    public float Min
    {
      get
      {
        return RangeMin;
      }
    }

    public float Size
    {
      get
      {
        return RangeMax - RangeMin;
      }
    }

    public MinMaxRange()
    {

      RangeMin = 0f;
      RangeMax = 0f;

    }

    public MinMaxRange(float value)
    {

      RangeMin = value;
      RangeMax = value;

    }

    public MinMaxRange(float min, float max)
    {

      RangeMin = min;
      RangeMax = max;

    }

    /// <summary>
    /// Without a RandomList the midpoint is returned, so a range of 2 to 4 gives 3.
    /// </summary>
    public float GetValue(RandomList randomList)
    {
      if (randomList == null)
      {
        return (RangeMin + RangeMax) / 2f;
      }

      return randomList.Range(RangeMin, RangeMax);
    }

    public float RangeMin;
    public float RangeMax;

  }
}
