using System;
using UnityEngine;
namespace Union.Common
{
  /// <summary>
  ///   Attribute for Min-Max Range slider properties
  /// </summary>
  public class MinMaxRangeAttribute : PropertyAttribute
  {

    /// <summary>
    ///   Attribute for Min-Max Range slider properties
    /// </summary>
    /// <param name="MinLimit">Minimum limit</param>
    /// <param name="MaxLimit">Maximum limit</param>
    public MinMaxRangeAttribute(float MinLimit, float MaxLimit)
    {

      this.MinLimit = MinLimit;
      this.MaxLimit = MaxLimit;
      this.Power = 0f;

    }

    /// <summary>
    ///   Attribute for Min-Max Range slider properties
    /// </summary>
    /// <param name="MinLimit">Minimum limit</param>
    /// <param name="MaxLimit">Maximum limit</param>
    /// <param name="Power">value power = v^Power</param>
    public MinMaxRangeAttribute(float MinLimit, float MaxLimit, float Power)
    {

      this.MinLimit = MinLimit;
      this.MaxLimit = MaxLimit;
      this.Power = Power;

    }

    public float GetPower(float value)
    {

      // Power <= 0 means the identity mapping in both directions.
      if (Power > 0f)
      {

        // Maps v to Power·v² + v. With Power 1, v = 2 gives 6.
        return value * (Power * value + 1f);

      }

      return value;

    }

    public float GetSource(float poweredValue)
    {

      if (Power <= 0f)
      {

        return poweredValue;

      }

      // Inverts GetPower by solving Power·x² + x − y = 0. With Power 1 and y = 6: sqrt(1 + 24) =
      // 5, so x1 = (−1 + 5) / 2 = 2.
      float a = Power;
      float b = 1.0f;
      float c = -poweredValue;
      var result = Mathf.Sqrt(b * b - 4f * a * c);
      var x1 = (-b + result) / (2f * a);

      // Prefers the root that lies within the limits. Otherwise the other root is returned without
      // a range check.
      if (x1 >= MinLimit && x1 <= MaxLimit)
      {

        return x1;

      }

      var x2 = (-b - result) / (2f * a);
      return x2;

    }

    public float MinLimit;
    public float MaxLimit;
    public float Power;

  }
}
