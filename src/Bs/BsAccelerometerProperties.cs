/*
 * Inspector values that tune leaning from the accelerometer: limits, per-axis side ratios, follow
 * thresholds and range, drag-speed scaling, side switching and pause timing; the class holds data
 * only and derives from LoadableComponent.
 */
using Union.Common;
using UnityEngine;


namespace Bs
{
public class BsAccelerometerProperties : LoadableComponent
{
/// <summary>
/// Vector3.zero converts implicitly to Vector2, dropping z.
/// </summary>
public Vector2 LeaningLimitDefault = Vector3.zero;
public float LeaningZLimit = -0.001f;

public Vector3 LeaningSideRatioForAccelerometer = Vector3.one;

public float LeaningFollowMoveMinimum = 0.035f;
public float LeaningFollowRatioByMove = 15;
public float LeaningFollowRatioMax = 15;
[MinMaxRange( 0, 0.5f, Power = 0.5f )]
public MinMaxRange LeaningFollowRange = new MinMaxRange( 0.0001f, 0.25f );

public float LeaningDragSpeedScaleByLeaning = 1;
public float LeaningDragSpeedScaleByLeaningOnMLY = 0.3f;
public float LeaningDragSpeedScaleByLeaningOffset = 0.1f;
public float LeaningDragSpeedScaleByMove = 1;

public float LeaningSideSwitch = 0.5f;
public float LeaningPauseByLeaningOffset = 0.005f;
public float LeaningPauseWait = 10;
public float LeaningPauseChangeTime = 2;


public BsAccelerometerProperties()
  {
  }
}
}
