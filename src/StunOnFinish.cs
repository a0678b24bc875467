/*
 * Collects the units reported through OnImpact during one action, ignoring repeats, and stuns each
 * for the set duration when the action finishes. OnStart must run first to create the set.
 */
using System.Collections.Generic;

using UnityEngine;

public class StunOnFinish : ActionEffect
{
  HashSet<Unit> unitsToStun;
  float stunDuration;

  public StunOnFinish(float stunDuration)
  {
    this.stunDuration = stunDuration;
  }

  public override void OnStart()
  {
    unitsToStun = new HashSet<Unit>();
  }

  public override void OnImpact(Unit caster, Unit target, Vector3 abilityLocation, Vector3 targetLocation)
  {
    if (!unitsToStun.Contains(target))
    {
      unitsToStun.Add(target);
    }
  }

  public override void OnFinish()
  {
    foreach (Unit U in unitsToStun)
    {
      U.AddStun(stunDuration);
    }
  }
}
