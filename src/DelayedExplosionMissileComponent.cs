using UnityEngine;

/// <summary>
/// After the delay, plays the impact effect where the missile stopped and hits the units in the
/// area with the damage and a push away from that point: the caster's enemies, or with friendly
/// fire every unit but the caster.
/// </summary>
public class DelayedExplosionMissileComponent : MissileComponent
{
    private ObjectPool<AnimatedEffect> effects;
    private int damage;
    private float push;
    private float delay;
    private ISearchArea area;
    private bool friendlyFire;

    public DelayedExplosionMissileComponent(ObjectPool<AnimatedEffect> effects, int damage, float push, float delay, ISearchArea area, bool friendlyFire)
    {
        this.effects = effects;
        this.damage = damage;
        this.push = push;
        this.delay = delay;
        this.area = area;
        this.friendlyFire = friendlyFire;
    }

    public override bool OnStop(Unit caster, Vector3 position, float timeSinceStop)
    {
        if (timeSinceStop < delay)
        {
            return false;
        }

        effects.Give().transform.position = position;
        foreach (Unit target in area.GetTargets(position, Vector3.zero, 1f))
        {
            if (target != caster && (friendlyFire || target.isPlayer != caster.isPlayer))
            {
                // A missile carries no action, so none is named as the cause.
                target.Damage(damage, null, caster, null, (target.GetPosition() - new Vector3(position.x, 0, position.z)).normalized * push);
            }
        }
        return true;
    }
}
