/*
 * A stage holds a type, an optional countdown timer and a list of components, and forwards each
 * Action lifecycle call to every component in array order. The concrete components below work only
 * through those hooks: invulnerability, delayed animation triggers, disabling pivots, a jump arc,
 * missile launch, eased movement and a channel splat. The effects do the same through impact and
 * stay calls: damage, plus magnet and push effects that disable targets while they are moved.
 * Components that change the caster in OnStart undo it in OnFinish or OnCancel, so a canceled
 * stage still leaves the caster restored.
 */
using System.Collections.Generic;
using UnityEngine;


public class ActionStage {
    public enum Type { Ready, Channel, Hold, Execute, Cooldown}

    public Type type { get; private set;}

    public Timer timer { get; private set;}

    ActionComponent[] components;

    Action castingAction;

    /// <summary>
    /// A timer exists only for a positive duration, so with the default of -1 timer stays null.
    /// Action activates the timer of every stage it enters except Ready, so non-Ready stages need a
    /// positive duration.
    /// </summary>
    public ActionStage(ActionStage.Type type, float duration = -1f, ActionComponent[] components = null){
        if(duration > 0f){
            timer = new Timer(duration, 0);
        }
        this.type = type;
        this.components = components;
    }

    /// <summary>
    /// The Action reference is pushed down to every component here. The Action constructor calls
    /// this once for each stage.
    /// </summary>
    public void SetCastingAction(Action action){
        castingAction = action;
        if (components != null){
            foreach(ActionComponent component in components){
                component.SetCastingAction(action);
            }
        }
    }

    /// <summary>
    /// timeDelta is the share of the frame this stage's timer took, not the whole frame.
    /// currentTime and maxTime are the stage timer's values after that time was removed.
    /// </summary>
    public void Update(float timeDelta, float currentTime, float maxTime){
        if(components != null){
            for (int i = 0; i < components.Length; i++)
            {
                components[i].Update(timeDelta, currentTime, maxTime);
            }
        }
    }

    public void OnStart(){
        if (components != null) {
            for (int i = 0; i < components.Length; i++)
            {
                components[i].OnStart();
            }
        }
    }
    public void OnCancel(){
        if (components != null) {
            for (int i = 0; i < components.Length; i++)
            {
                components[i].OnCancel();
            }
        }
    }

    public void OnFinish(){
        if (components != null) {
            for (int i = 0; i < components.Length; i++)
            {
                components[i].OnFinish();
            }
        }
    }

    public void OnParry(){
        if (components != null) {
            for (int i = 0; i < components.Length; i++)
            {
                components[i].OnParry();
            }
        }
    }

    public void Activate(Vector3 position, Vector3 direction){
        if (components != null) {
            for (int i = 0; i < components.Length; i++)
            {
                components[i].Activate(position, direction);
            }
        }
    }

    /// <summary>
    /// Recycle ends the timer and calls OnCancel on the components, not OnFinish, so a component
    /// with something active undoes it the same way as on cancel.
    /// </summary>
    public void Recycle(){
        if (timer != null) {timer.Complete();}
        if (components != null){
            for (int i = 0; i < components.Length; i++){
                components[i].OnCancel();
            }
        }
    }
}

public class AddInvulnerabilityComponent : ActionComponent{
    public AddInvulnerabilityComponent(Unit caster, float invulnerabilityTime){
        this.caster = caster;
        this.invulnerabilityTime = invulnerabilityTime;
    }

    float invulnerabilityTime;
    Unit caster;
    public override void OnStart()
    {
        // Invulnerability is granted once, each time the stage starts.
        caster.AddInvulnerability(invulnerabilityTime);
    }
}

public class AnimationTriggerComponent : ActionComponent {
	public AnimationTriggerComponent(Unit caster, string triggerName, bool arms = true, float delay = -1){
        this.caster = caster;
        this.triggerName = triggerName;
        this.delay = delay;
        this.arms = arms;
        if (delay > 0) {
            delayTimer = new Timer(delay, 0);
        }
    }

    string triggerName;
    Unit caster;
    bool arms;

    Timer delayTimer;
    float delay = -1f;

    public override void OnStart()
    {
        // A delay of zero or less fires the trigger at once. Otherwise only the delay timer is
        // started, and Update fires the trigger later.
        if (delay <= 0) {
            caster.animations.SetTrigger(triggerName, arms);
        } else {
            delayTimer.Activate(false);
        }

    }

    public override void Update(float timeDelta, float currentTime, float maxTime)
    {
        // The delay counts down with the stage's share of time. The trigger fires once, on the
        // pass where the timer becomes done.
        if (delay > 0 && !delayTimer.done) {
            delayTimer.AddTime(-timeDelta);
            if (delayTimer.done) {
                caster.animations.SetTrigger(triggerName, arms);
            }
        }
    }
}

/// <summary>
/// Disables pivots when the stage starts and enables them again after endDuration or when the stage
/// finishes or is cancelled, whichever comes first. The reenabled flag keeps them from being
/// enabled twice.
/// </summary>
public class DisablePivotsComponent : ActionComponent {
    public DisablePivotsComponent(Unit caster, float endDuration){
        this.caster = caster;
        this.endDuration = endDuration;
        endTimer = new Timer(endDuration, 0);
    }

    float endDuration;
    Unit caster;
    Timer endTimer;
    bool reenabled;

    public override void OnStart()
    {
        if(caster.pivotManager != null){
        caster.pivotManager.SetPivotsEnabled(false);
        }
        endTimer.Activate(false);
        // Clearing the flag on each start lets a new run of the stage enable the pivots again.
        reenabled = false;
    }

    public override void Update(float timeDelta, float currentTime, float maxTime)
    {
        if(!endTimer.done){
            endTimer.AddTime(-timeDelta);
            if(endTimer.done){
                if (caster.pivotManager != null) {
                    caster.pivotManager.SetPivotsEnabled(true);
                }
                reenabled = true;
            }
        }
    }

    public override void OnCancel()
    {
        OnFinish();
    }

    public override void OnFinish()
    {
        if (!reenabled){
            reenabled = true;
            if (caster.pivotManager != null) {
                caster.pivotManager.SetPivotsEnabled(true);
            }
        }
    }

}

public class DamageEffect : ActionEffect{
    public DamageEffect(float push, int damage){
        this.push = push;
        this.damage = damage;
        
    }

    float push;
    int damage;

    public override void OnImpact(Unit caster, Unit target, Vector3 abilityLocation, Vector3 targetLocation)
    {
        // The parry source is the caster only when it reports that it can be parried, and null
        // otherwise. The push points from the ability location to the target, scaled by push. The
        // caster must implement IGiveAIInfo, because the explicit cast throws otherwise.
        target.Damage(damage, CastingAction, caster, ((IGiveAIInfo)caster).CanBeParried() ? caster : null, (target.transform.position - abilityLocation).normalized * push);
    }

}

public class JumpComponent : ActionComponent{
    public JumpComponent(Unit caster, float height){
        this.height = height;
        this.caster = caster;
    }

    float height;
    Unit caster;
    bool jumping;

    public override void Update(float timeDelta, float currentTime, float maxTime)
    {
        // The arc is the parabola 1 - (2t - 1)^2 over the stage's timer. At t 0 or 1 it is 0, at t
        // 0.5 it is 1, and at t 0.25 it gives 0.75 of height. The caster's y is set outright, not
        // added to.
        float t = (maxTime - currentTime) / maxTime;
        float heightModifier = 1 - Mathf.Pow(2 * t - 1, 2);
        caster.transform.position = new Vector3(caster.transform.position.x, height * heightModifier, caster.transform.position.z);
    }

    public override void OnStart()
    {
        // Collision is turned off and falling is blocked during the jump so the unit is not pushed
        // or dropped in midair. OnFinish, or OnCancel while the jump runs, puts it back on the
        // ground at y 0.
        caster.GetCollisionAgent().disabled = true;
        caster.canFall = false;
        jumping = true;
    }

    public override void OnCancel()
    {
        // The jumping flag keeps a cancel that arrives without a started jump from snapping the
        // caster to the ground.
        if (jumping){
            OnFinish();
        }
    }

    public override void OnFinish()
    {
        jumping = false;
        caster.GetCollisionAgent().disabled = false;
        caster.canFall = true;
        caster.transform.position = new Vector3(caster.transform.position.x, 0, caster.transform.position.z);
    }
}

public class LaunchMissileComponent : ActionComponent {
    public LaunchMissileComponent(Unit caster, ObjectPool<Missile> missilePool, MissileComponent[] components, float speed, float distance,
    float timeDelay = 0, bool stopOnUnits = true, bool stopOnWalls = true){
        this.missilePool = missilePool;
        this.components = components;
        this.timeDelay = timeDelay;
        this.caster = caster;
        this.speed = speed;
        this.distance = distance;
        this.stopOnUnits = stopOnUnits;
        this.stopOnWalls = stopOnWalls;
    }


    ObjectPool<Missile> missilePool;
    MissileComponent[] components;

    float timeDelay;
    float currentTimeDelay;
    bool missileLaunched;

    Unit caster;

    Vector3 direction;
    Vector3 offset;

    float speed;
    float distance;

    bool stopOnUnits;
    bool stopOnWalls;


    /// <summary>
    /// The position passed to Action.Activate arrives here as offset. It is added to the caster's
    /// position at launch time, not at activation.
    /// </summary>
    public override void Activate(Vector3 offset, Vector3 direction)
    {
        this.offset = offset;
        this.direction = direction;
        currentTimeDelay = 0;
        missileLaunched = false;

    }


    private void UpdateTimeDelay(float timeDelta){
        currentTimeDelay += timeDelta;
        // Stage time adds up until it reaches timeDelay, and then one missile is launched. With
        // timeDelay 0 it launches on the first Update, and missileLaunched keeps later frames from
        // launching again.
        if (currentTimeDelay >= timeDelay && !missileLaunched){
            missileLaunched = true;

            // The missile comes from the pool, and the component's own missile components and
            // flight settings are applied before launch.
            Missile projectile = missilePool.Give();
            projectile.SetProperties(caster, components, speed, distance, stopOnUnits, stopOnWalls);
            projectile.Launch(caster.transform.position + offset, direction);
        }
    }

    public override void Update(float timeDelta, float currentChannelTime, float maxChannelTime)
    {
        UpdateTimeDelay(timeDelta);
    }

}

public class MoveComponent : ActionComponent{
    public MoveComponent(Transform caster, float moveSpeed, float moveTime, float timeDelay = 0, bool easeIn = true, bool easeOut = true){
        this.easeIn = easeIn;
        this.easeOut = easeOut;
        this.caster = caster;
        this.timeDelay = timeDelay;
        if (easeIn & easeOut){
            // Easing loses distance, so the speed is raised to keep the total the same. With 10%
            // spent easing at each end, the speed divides by 0.9; with easing at one end only, it
            // divides by 0.95; with no easing it stays. For example, 9 becomes 10.
            this.moveSpeed = moveSpeed / (1.0f - easingInOutRatio);
        } else if (!easeIn & !easeOut){
            this.moveSpeed = moveSpeed;
        } else {
            this.moveSpeed = moveSpeed / (1.0f - easingInOutRatio / 2.0f);
        }
        this.moveTime = moveTime;
    }

    float timeDelay;
    float currentDelayTime;
    float currentMoveTime;
    Vector3 direction;
    float moveSpeed;
    float moveTime;
    Transform caster;
    const float easingInOutRatio = 0.1f;
    float currentMove;
    bool easeIn = true;
    bool easeOut = true;


    /// <summary>
    /// Each activation resets the delay, elapsed time and distance moved, and keeps only the
    /// direction's unit vector.
    /// </summary>
    public override void Activate(Vector3 position, Vector3 direction){
        currentDelayTime = 0;
        currentMoveTime = 0;
        currentMove = 0;
        this.direction = direction.normalized;
    }

    public override void Update(float timeDelta, float currentChannelTime, float maxChannelTime)
    {
        float remainingTime = timeDelta;
            // Time past the delay moves the caster on the same frame. For example, with timeDelay
            // 0.2, currentDelayTime 0.15 and timeDelta 0.1, the delay reaches 0.25 and 0.05 is
            // left for moving.
            if (currentDelayTime < timeDelay){
                currentDelayTime += remainingTime;
                remainingTime = Mathf.Max(0, currentDelayTime - timeDelay);
            }

            if (remainingTime > 0 && currentMoveTime < moveTime){

                // Elapsed move time is capped at moveTime, so the distance formulas below are only
                // evaluated within the move.
                float newTime = Mathf.Min(moveTime, currentMoveTime + remainingTime);


                float relevantMove;
                if (easeIn){
                    if (newTime < easingInOutRatio * moveTime){ // Ease in
                        // During the first 10% of moveTime, speed rises linearly from zero, so
                        // distance grows with the square of time.
                        relevantMove = moveSpeed * newTime * newTime / (2.0f * easingInOutRatio * moveTime);
                    } else if (!easeOut || newTime < moveTime - easingInOutRatio * moveTime){ // no easing out
                        // After ease-in, distance is full speed minus the half-ratio of moveTime
                        // lost while easing in. At newTime 0.9 × moveTime this gives 0.85 ×
                        // moveTime × moveSpeed, which matches the start of the ease-out formula.
                        relevantMove = moveSpeed * (newTime - easingInOutRatio * moveTime/2.0f);
                    } else { // Ease out
                        float relevantTime = newTime  - (moveTime - easingInOutRatio*moveTime); // time trapped in easing out
                        // The 0.85 equals 1 - 1.5 × easingInOutRatio for the 0.1 ratio. At the end
                        // (relevantTime 0.1 × moveTime) the total is 0.9 × moveTime × moveSpeed,
                        // which is the original speed times moveTime.
                        relevantMove = moveSpeed * (relevantTime + 0.85f*moveTime - relevantTime * relevantTime / (2.0f * easingInOutRatio * moveTime)); // distance travelled until end of ease out
                        }
                } else {
                    // The 0.9 equals 1 - easingInOutRatio. With ease-out only, the end total is
                    // 0.95 × moveTime × moveSpeed, which is again the original speed times
                    // moveTime.
                    float noEasingOutTime = 0.9f * moveTime;
                    if (!easeOut || newTime < noEasingOutTime){
                        relevantMove = moveSpeed * (newTime); // remaining counts for all until start of ease out
                    } else { // ease out
                        float easingOutTime = easingInOutRatio * moveTime;
                        float relevantTime = newTime - noEasingOutTime;
                        // Without ease-in, speed is constant until 90% of moveTime and then, with
                        // ease-out, slows linearly to zero.
                        relevantMove = moveSpeed * (newTime - relevantTime*relevantTime / 2 / easingOutTime);
                    }
                }
                // move caster forward
                caster.position += direction * (relevantMove - currentMove);
                currentMove = relevantMove;

                currentMoveTime = newTime;
        }
    }
}
public class PersistentMagnetEffect : ActionEffect {
    public PersistentMagnetEffect(float magnetSpeed, Transform targetTransform, Transform rotationHintTransform, Vector3 projectionAxis){
        this.magnetSpeed = magnetSpeed;
        this.targetTransform = targetTransform;
        this.rotationHintTransform = rotationHintTransform;
        this.projectionAxis = projectionAxis.normalized;
    }

    Vector3 projectionAxis;
    float magnetSpeed;
    HashSet<Unit> disabledUnits;
    Transform targetTransform;
    Transform rotationHintTransform;

    public override void OnStart(){
        // Each stage start begins a new set of disabled units. OnStart must run before OnStay,
        // because the set is created here.
        disabledUnits = new HashSet<Unit>();
    }

    public override void OnStay(float timeDelta, Unit caster, Unit target, Vector3 abilityLocation, Vector3 targetLocation)
    {
        // Every unit touched is disabled and remembered, so OnFinish or OnCancel can enable all of
        // them again.
        target.disabled = true;
        if(!disabledUnits.Contains(target)){disabledUnits.Add(target);}

        if (projectionAxis == Vector3.zero){
            // With a zero axis, the target moves straight toward targetTransform at magnetSpeed
            // per second. MoveTowards keeps it from passing that point.
            target.transform.position = Vector3.MoveTowards(target.transform.position, targetTransform.position, magnetSpeed * timeDelta);
        } else {
            // The axis is turned into the frame facing rotationHintTransform.forward. The target
            // is pulled only along that axis, and the step is capped at the projected distance so
            // it does not overshoot.
            Vector3 normalAxis =Quaternion.LookRotation(rotationHintTransform.forward, Vector3.up) *  projectionAxis;
            Vector3 targetDirection = targetTransform.position - target.transform.position;
            Vector3 projection = normalAxis * Vector3.Dot(targetDirection, normalAxis);
            target.transform.position += projection.normalized * Mathf.Min(projection.magnitude, magnetSpeed * timeDelta);
        }
     }

    public override void OnFinish()
    {
        foreach (Unit unit in disabledUnits){
            unit.disabled = false;
        }
    }

    public override void OnCancel(){
        foreach (Unit unit in disabledUnits){
            unit.disabled = false;
        }
    }
}

public class PersistentPushEffect : ActionEffect {
    public PersistentPushEffect(float pushSpeed){
        this.pushSpeed = pushSpeed;
    }
    /// <summary>
    /// The one-argument constructor leaves projectionAxis at zero, which selects the radial push in
    /// OnStay.
    /// </summary>
    public PersistentPushEffect(float pushSpeed, Vector3 projectionAxis, Transform rotationHintTransform){
        this.pushSpeed = pushSpeed;
        this.projectionAxis = projectionAxis;
        this.rotationHintTransform = rotationHintTransform;
    }

    float pushSpeed;
    HashSet<Unit> disabledUnits;

    Vector3 projectionAxis;
    Transform rotationHintTransform;

    public override void OnStart()
    {
        disabledUnits = new HashSet<Unit>();
    }

    public override void OnStay(float timeDelta, Unit caster, Unit target, Vector3 abilityLocation, Vector3 targetLocation)
    {
        target.disabled = true;
        if(!disabledUnits.Contains(target)){disabledUnits.Add(target);}

        if (projectionAxis == Vector3.zero){
            // The target is pushed away from the ability location at pushSpeed per second. Unlike
            // the magnet, there is no cap on the distance.
            target.transform.position += (targetLocation - abilityLocation).normalized * pushSpeed * timeDelta;
        } else {
            Vector3 normalAxis = Quaternion.LookRotation(rotationHintTransform.forward, Vector3.up) * projectionAxis;
            Vector3 direction = targetLocation - abilityLocation;
            Vector3 projection = normalAxis * Vector3.Dot(direction, normalAxis);
            // Only the direction of the projection is used, so the push runs along the rotated
            // axis at full pushSpeed however far off-axis the target is.
            target.transform.position += projection.normalized * pushSpeed * timeDelta;
        }
    }

    public override void OnFinish()
    {
        foreach (Unit unit in disabledUnits){
            unit.disabled = false;
        }
    }

    public override void OnCancel(){
        foreach (Unit unit in disabledUnits){
            unit.disabled = false;
        }
    }
}

public class SearchChannelComponent : ActionComponent {

    public SearchChannelComponent(Unit caster, ObjectPool<Splat> splatPool, ISearchArea searchArea, float offsetFactor = 1, bool follow = true){
        this.caster = caster;
        this.splatPool = splatPool;
        this.search = searchArea;
        this.follow = follow;
        this.offsetFactor = offsetFactor;
    }
    public ISearchArea search;
    public ObjectPool<Splat> splatPool;
    Splat splat;
    public Unit caster;
    Vector3 offset;

    Vector3 direction;
    bool follow;

    float offsetFactor;

    Vector3 noFollowTargetPos;

    public override void Activate(Vector3 offset, Vector3 direction)
    {
        splat = null;
        this.offset = offset * offsetFactor;
        this.direction = direction;
        // With follow off, a fixed world point is saved from the caster's position at activation.
        if (!follow) {noFollowTargetPos = caster.transform.position + offset*offsetFactor;}
        
    }

    public override void Update(float timeDelta, float currentChannelTime, float maxChannelTime)
    {
        // A splat is created only while maxChannelTime - currentChannelTime is at least the
        // caster's parryDuration. A splat that was deactivated elsewhere is replaced under the
        // same rule.
        if(splat == null || !splat.gameObject.activeSelf){
            if(maxChannelTime - currentChannelTime >= caster.parryDuration){
                CreateSplat();
            }
        }
        if(maxChannelTime - currentChannelTime >= caster.parryDuration) {
            // The splat's phase runs over maxChannelTime minus parryDuration. For example, with
            // maxChannelTime 2, parryDuration 0.5 and currentChannelTime 1, it gets
            // PhaseUpdate(0.5, 1.5).
            splat.PhaseUpdate(maxChannelTime - currentChannelTime - Mathf.Max(0, caster.parryDuration), maxChannelTime - Mathf.Max(0, caster.parryDuration));
        }
    }

    private void CreateSplat(){
        splat = splatPool.Give();
        // With follow on, the caster's transform is passed so the splat can track the caster.
        // Otherwise null is passed.
        search.PlaceSplat(splat, caster.transform.position, offset, direction, follow ? caster.transform : null);
    }

    /// <summary>
    /// The splat is handed to the caller, and the field is cleared so a later cancel or parry does
    /// not fade it.
    /// </summary>
    public Splat GetSplat() {
        Splat tmp = splat;
        splat = null;
        return tmp;
    }

    public bool HasSplat() {return splat != null;}

    /// <summary>
    /// A splat is expected to exist here, because it is faded without a null check.
    /// </summary>
    public override void OnParry()
    {
        splat.StartFade();
        splat = null;
    }

    public override void OnCancel()
    {
        if (splat != null) {
            splat.StartFade();
        }
        splat = null;
    }
}
