using UnityEngine;

/// <summary>
/// What a missile does where it stops. The missile calls OnStop every frame from the moment it
/// stops, with the seconds since then, until the component says it is done; then it is recycled.
/// </summary>
public abstract class MissileComponent
{
    public abstract bool OnStop(Unit caster, Vector3 position, float timeSinceStop);
}
