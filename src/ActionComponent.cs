/*
 * Base classes for the parts an ability is built from. Stage components get no-op lifecycle hooks.
 * Effects get impact and stay hooks. Both know the owning Action through CastingAction. The
 * implicit array conversions let a single instance be passed where an array parameter is expected.
 */
using UnityEngine;

public abstract class ActionComponent {
    protected Action CastingAction { get; private set; }

    /// <summary>
    /// Lets one component be passed directly as the components array, such as the last argument of
    /// the ActionStage constructor.
    /// </summary>
    public static implicit operator ActionComponent[](ActionComponent a){ return new ActionComponent[] {a}; }

    public virtual void Activate(Vector3 position, Vector3 direction){}
    public virtual void Update(float timeDelta, float currentTime, float maxTime){}

    public virtual void OnStart(){}
    public virtual void OnCancel(){}
    public virtual void OnFinish(){}
    public virtual void OnParry(){}

    /// <summary>
    /// ActionStage.SetCastingAction calls this for each of its components when an Action is built.
    /// </summary>
    public virtual void SetCastingAction(Action action){ CastingAction = action; }
}

public class ActionEffect {
    protected Action CastingAction { get; private set; }

    public static implicit operator ActionEffect[](ActionEffect a){return new ActionEffect[] {a}; }

    public virtual void OnStart() { }
    public virtual void OnFinish() { }
    public virtual void OnCancel() { }

    /// <summary>
    /// The caster, the target and both locations are supplied by the caller on each hit. The effect
    /// keeps only CastingAction as its own state.
    /// </summary>
    public virtual void OnImpact(Unit caster, Unit target, Vector3 abilityLocation, Vector3 targetLocation){}

    public virtual void OnStay(float timeDelta, Unit caster, Unit target, Vector3 abilityLocation, Vector3 targetLocation){}

    public void SetCastingAction(Action action) { CastingAction = action;}
}
