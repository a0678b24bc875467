/*
 * Rotates the unit's pivotManagerRotation by yAngle about the world up axis, either when the
 * action starts or when it finishes. A turn made at start is undone on cancel by applying the
 * inverse rotation.
 */
using UnityEngine;

public class SetFacingDirectionComponent : ActionComponent
{
  Unit unit;
  float yAngle;
  bool onFinish;
  public SetFacingDirectionComponent(Unit unit, float yAngle, bool onFinish = false)
  {
    this.unit = unit;
    this.yAngle = yAngle;
    this.onFinish = onFinish;
  }

  public override void OnStart()
  {
    if (!onFinish)
    {
      unit.pivotManagerRotation = Quaternion.Euler(0, yAngle, 0) * unit.pivotManagerRotation;
    }
  }

  public override void OnFinish()
  {
    if (onFinish)
    {
      unit.pivotManagerRotation = Quaternion.Euler(0, yAngle, 0) * unit.pivotManagerRotation;
    }
  }

  public override void OnCancel()
  {
    if (!onFinish)
    {
      unit.pivotManagerRotation = Quaternion.Inverse(Quaternion.Euler(0, yAngle, 0)) * unit.pivotManagerRotation;
    }
  }
}
