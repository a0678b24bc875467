using System;
using UnityEngine;

/// <summary>
/// Apple monster unit, has 3 stage primary action that targets a sector in front of the monster, secondary action that rolls
/// a short distance while invulnerable, primary combo that repeats the attack and secondary combo that is a stab attack pulling the target in
/// </summary>
public class Apple : Unit, ILevelLayerOptions, IGiveAIInfo
{
    // Parameters of the primary action
    /// <summary>
    /// Duration of the primary action channeling, first stage of the action
    /// </summary>
    public static float primaryChannelTime = .3f;
    /// <summary>
    /// Time the travel lasts
    /// </summary>
    private static float primaryTravelTime = 0.0665f;   // time to travel, otherwise adds up to original action run time
    /// <summary>
    /// Travel speed during primary action
    /// </summary>
    private static float primaryTravelSpeed = 25f;
    /// <summary>
    /// Duration of the primary action ready state, ready state means the attack is about to happen, second stage of the action
    /// </summary>
    private static float primaryReadyTime = .25f;
    /// <summary>
    /// Duration of the primary action attack, this is when the attack is executed
    /// </summary>
    private static float primaryAttackTime = .2f;

    /// <summary>
    /// Query purposes only. Unit will move this distance during action.
    /// </summary>
    public static float primaryTravelDistance = primaryTravelTime * primaryTravelSpeed;

    // Parameters for attack
    /// <summary>
    /// Attack damage dealt to player.
    /// </summary>
    private static int attackDamage = 1;
    /// <summary>
    /// Attack knockback dealt to player.
    /// </summary>
    private static float attackPush = 15f;
    /// <summary>
    /// Radius of the attack, in total it is twice the radius.
    /// </summary>
    private float attackRadius = 3f;
    /// <summary>
    /// Degrees of the target area's whole arc, centred on the facing.
    /// </summary>
    private float attackAngle = 136f;

    /// <summary>
    /// Builds the actions. The primary action channels while travelling forward, holds, readies and then deals the attack damage.
    /// </summary>
    protected override void OnFirstTimeLoadForPlay()
    {
        base.OnFirstTimeLoadForPlay();
        // Travel runs for 0.0665 s at 25 units per second, so the unit moves about 1.66 units
        // during the channel, the same figure exposed as primaryTravelDistance.
        ActionComponent travel = new MoveComponent(transform, primaryTravelSpeed, primaryTravelTime, parryDuration, true, true);

        AnimationTriggerComponent channel = new AnimationTriggerComponent(this, "Walk", false, -1);
        // The Idle trigger is given primaryTravelTime so the walk animation stops when the travel
        // ends rather than at the end of the channel stage.
        AnimationTriggerComponent stop = new AnimationTriggerComponent(this, "Idle", false, primaryTravelTime);

        // Setup attack target to search
        SearchChannelComponent area = new SearchChannelComponent(this, new ObjectPool<Splat>("AppleAttackSplat", 5), new SectorSearchArea(attackRadius, Mathf.Deg2Rad * attackAngle), 1.0f, true);

        // Attack component
        SearchExecuteComponent findArea = new SearchExecuteComponent(area, null, null, 1f, true, true, false, SearchExecuteComponent.Type.Fixed);

        // Ready, channel and stop are reused by both the primary action and the combos, so
        // changing one of them changes every action that holds it.
        AnimationTriggerComponent ready = new AnimationTriggerComponent(this, "Ready", true, -1);

        // This hit searches through findArea, so the damage lands on whatever the fixed area
        // captured in the ready stage, not on a fresh area.
        SearchExecuteComponent hit = new SearchExecuteComponent(findArea, new ActionEffect[] { new DamageEffect(attackPush, attackDamage) }, null, 1f, true, true, true, SearchExecuteComponent.Type.Regular);

        // Primary action
        PrimaryAction = new Action(this, new ActionStage[] {
            new ActionStage(ActionStage.Type.Channel, primaryChannelTime, new ActionComponent[]{ travel, area, channel, stop }),
            new ActionStage(ActionStage.Type.Hold, .75f, null),
            new ActionStage(ActionStage.Type.Execute, primaryReadyTime, new ActionComponent[]{ findArea, ready }),
            new ActionStage(ActionStage.Type.Execute, primaryAttackTime, new ActionComponent[]{ hit }),
            new ActionStage(ActionStage.Type.Cooldown, .5f, null),
        });

        // The combo reuses the ready and hit components of the primary action but has no channel
        // or cooldown, so it starts straight at the attack and ends right after it.
        PrimaryCombo = new Action(this, new ActionStage[] {
            new ActionStage(ActionStage.Type.Execute, primaryReadyTime, new ActionComponent[]{ findArea, ready }),
            new ActionStage(ActionStage.Type.Execute, primaryAttackTime, new ActionComponent[]{ hit }),
        });

        // Secondary action, roll with invulnerability
        ActionComponent dash = new MoveComponent(transform, secondaryTravelDistance / secondaryMoveTime, secondaryMoveTime, 0, true, true);
        // Invulnerability lasts exactly as long as the roll movement, so changing
        // secondaryMoveTime changes both together.
        ActionComponent invulnerability = new AddInvulnerabilityComponent(this, secondaryMoveTime);
        AnimationTriggerComponent rollStart = new AnimationTriggerComponent(this, "Roll", true, -1);
        AnimationTriggerComponent rollEnd = new AnimationTriggerComponent(this, "Roll", false, -1);

        SecondaryAction = new Action(this, new ActionStage[] {
            new ActionStage(ActionStage.Type.Execute, secondaryMoveTime, new ActionComponent[]{ dash, invulnerability, rollStart, rollEnd }),
            new ActionStage(ActionStage.Type.Cooldown, 7f, null),
        });

        // Secondary combo, stab out, hold and pull back in
        SearchChannelComponent stabArea = new SearchChannelComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(.9f, secondaryComboLength), 1f, true);
        // The magnet, push and stun effects are shared by all three stab components, so each stage
        // applies the same instances.
        ActionEffect magnet = new PersistentMagnetEffect(1f, transform, transform, new Vector3(1, 0, 0));
        ActionEffect stabDamage = new DamageEffect(0, 1);
        // Push speed is length divided by sub time, halved: 3 / 0.125 * 0.5 = 12 units per second,
        // so in one 0.125 s stage the push covers half the stab length.
        ActionEffect pushOut = new PersistentPushEffect(secondaryComboLength / secondaryComboExecuteSubTime * .5f, new Vector3(0, 0, 1), transform);
        // The pull back uses the same speed negated, so the inward stage undoes the outward push.
        ActionEffect pushIn = new PersistentPushEffect(-secondaryComboLength / secondaryComboExecuteSubTime * .5f, new Vector3(0, 0, 1), transform);
        ActionEffect stun = new StunOnFinish(.75f);

        SearchExecuteComponent stabOut = new SearchExecuteComponent(stabArea, new ActionEffect[] { magnet, pushOut, stabDamage }, null, 1f, true, true, false, SearchExecuteComponent.Type.Regular);
        SearchExecuteComponent stabStay = new SearchExecuteComponent(stabOut, new ActionEffect[] { magnet }, null, 1f, true, false, false, SearchExecuteComponent.Type.Fixed);
        // Only the final pull-in stun applies, so the target is stunned for 0.75 s after being
        // dragged back.
        SearchExecuteComponent stabIn = new SearchExecuteComponent(stabStay, new ActionEffect[] { magnet, pushIn, stabDamage, stun }, null, 1f, true, false, true, SearchExecuteComponent.Type.Reverse);

        AnimationTriggerComponent stab = new AnimationTriggerComponent(this, "Stab", true, -1);

        // The stab reuses travel, channel and stop from the primary action, so the combo first
        // steps forward as the primary does.
        SecondaryCombo = new Action(this, new ActionStage[] {
            new ActionStage(ActionStage.Type.Execute, secondaryComboWaitTime, new ActionComponent[]{ stabArea, travel, stab, channel, stop }),
            new ActionStage(ActionStage.Type.Execute, secondaryComboExecuteSubTime, new ActionComponent[]{ stabOut }),
            new ActionStage(ActionStage.Type.Execute, secondaryComboWaitTime, new ActionComponent[]{ stabStay }),
            new ActionStage(ActionStage.Type.Execute, secondaryComboExecuteSubTime, new ActionComponent[]{ stabIn }),
        });

        // Both combos are turned on here, after every action they need has been built.
        usePrimaryCombo = true;
        useSecondaryCombo = true;
    }

    /// <summary>
    /// Parameters of the secondary action
    /// </summary>
    public static float secondaryTravelDistance = 4f;   // movement distance
    /// <summary>
    /// How long the movement lasts
    /// </summary>
    private static float secondaryMoveTime = .2f;       // duration

    /// <summary>
    /// Creates the AI and sets the animation speeds to match the action times.
    /// </summary>
    protected override void OnLoadForPlay()
    {
        // The AI has to exist before base setup runs, since base loading may read defaultInput.
        defaultInput = AppleAI.CreateAI(this, AIType);
        base.OnLoadForPlay();
        animations.SetAnimationTime("GuardSpeed", parryDuration, true);
        animations.SetAnimationTime("ChannelSpeed", primaryChannelTime, true);
        animations.SetAnimationTime("ReadySpeed", primaryReadyTime, true);
        animations.SetAnimationTime("AttackSpeed", primaryAttackTime, true);
        animations.SetAnimationTime("RollSpeed", secondaryMoveTime, true);
        // RollSpeed is set for both true and false flags because the roll trigger is fired both as
        // start and as end.
        animations.SetAnimationTime("RollSpeed", secondaryMoveTime, false);

        animations.SetAnimationTime("StabChannelSpeed", secondaryComboWaitTime, true);
        animations.SetAnimationTime("StabOutSpeed", secondaryComboExecuteSubTime, true);
        animations.SetAnimationTime("StabStaySpeed", secondaryComboWaitTime, true);
        animations.SetAnimationTime("StabInSpeed", secondaryComboExecuteSubTime, true);
    }

    /// <summary>
    /// Uses primary action
    /// </summary>
    protected override void ActivatePrimaryAction()
    {
        base.ActivatePrimaryAction();
        Vector3 dir = (CurrentInput.GetActionTarget() - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
        // The action origin is placed a quarter unit ahead along the aim so the sector starts just
        // in front of the unit.
        PrimaryAction.Activate(dir * 0.25f, dir);
    }

    /// <summary>
    /// Secondary action, rolls towards target
    /// </summary>
    protected override void ActivateSecondaryAction()
    {
        base.ActivateSecondaryAction();
        Vector3 dir = (CurrentInput.GetActionTarget() - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
        SecondaryAction.Activate(transform.position, dir);
    }

    /// <summary>
    /// Primary combo
    /// Repeats the ready and the attack of the primary action
    /// </summary>
    protected override void ActivatePrimaryCombo()
    {
        base.ActivatePrimaryCombo();
        // The combo uses actionFacing from the previous action instead of re-aiming, so it strikes
        // the way the primary was facing.
        PrimaryCombo.Activate(actionFacing * 0.25f, actionFacing);   // Quick Attack Combo after primary
    }

    /// <summary>
    /// Parameters for the secondary combo
    /// </summary>
    private static float secondaryComboExecuteSubTime = .125f;
    private static float secondaryComboWaitTime = .33f;
    private static float secondaryComboLength = 3f;

    /// <summary>
    /// Secondary combo first warns about incoming attack and then quickly attacks
    /// </summary>
    protected override void ActivateSecondaryCombo()
    {
        base.ActivateSecondaryCombo();
        // The stab starts 0.66 units ahead of the unit along the existing facing.
        SecondaryCombo.Activate(actionFacing * 0.66f, actionFacing);
    }

    #region Level options
    /// <summary>
    /// Option 0 is reserved for player control, so AI enum values sit one place higher in the
    /// option list.
    /// </summary>
    private const int AI_OFFSET = 1;

    AppleAI.Type AIType = AppleAI.Type.Training;

    /// <summary>
    /// Returns a list of all AI types
    /// </summary>
    public string[] GetOptions()
    {
        string[] names = System.Enum.GetNames(typeof(AppleAI.Type));
        string[] options = new string[names.Length + 1];
        // This entry must stay first to match AI_OFFSET and the option 0 checks below.
        options[0] = "Player";
        for(int i = 0; i < names.Length; i++)
        {
            options[i + 1] = names[i];
        }
        return options;
    }
    /// <summary>
    /// Returns current AI type
    /// </summary>
    public int GetCurrentOption()
    {
        if (isPlayer)
            return 0;
        return (int)AIType + AI_OFFSET;
    }
    /// <summary>
    /// Sets the unit to new AI type
    /// </summary>
    public void ApplyOption(int option)
    {
        if (option == 0)
        {
            isPlayer = true;
            return;
        }
        isPlayer = false;
        // Option values above the enum count are cast without a range check.
        AIType = (AppleAI.Type)(option - AI_OFFSET);
    }
    #endregion

    public float TimeToDanger()
    {
        if (PrimaryAction.Ready())                  // primary action is assumed to be the main attack
        {
            // From idle, danger arrives after the full channel plus the ready stage; with the
            // values here that is 0.3 + 0.25 = 0.55 s.
            return PrimaryAction.GetMaxTime(ActionStage.Type.Channel) + primaryReadyTime;
        }
        else if(PrimaryAction.ReadyOrChannel() || PrimaryAction.CheckStageType(ActionStage.Type.Hold))
        {
            // Remaining channel time plus ready time.
            return PrimaryAction.GetTime(ActionStage.Type.Channel) + primaryReadyTime;
        }
        else if (PrimaryAction.CheckStageType(ActionStage.Type.Execute))
        {
            // The second execute stage is the hit itself, so the danger is immediate there.
            if (PrimaryAction.GetStageIndexWithinType() != 0)
                return 0;   // Currently attacking
            else
                return PrimaryAction.GetTime(ActionStage.Type.Execute, 0);
        }
        else
        {
            // During cooldown, the estimate adds a full new channel and ready stage after the
            // remaining cooldown.
            return PrimaryAction.GetTime(ActionStage.Type.Cooldown) + 
                PrimaryAction.GetMaxTime(ActionStage.Type.Channel) + primaryReadyTime;
        }
    }
    public float AdvancedTimeToDanger()
    {
        // When primaryCombo holds, the remaining secondary execute time is also counted and the
        // smaller estimate wins.
        return Mathf.Min(TimeToDanger(), 
            primaryCombo ? SecondaryAction.GetTime(ActionStage.Type.Execute) : Mathf.Infinity);
    }
    public bool CanParry()
    {
        // Parrying is only allowed while the primary action is idle.
        return PrimaryAction.Ready();  // Can only parry during idle
    }
    public bool CanBeParried()
    {
        return true;
    }
    public override int GetAIDifficulty()
    {
        return AppleAI.GetDifficulty(AIType);
    }

    public override void SetAI(int difficulty)
    {
        AIType = AppleAI.GetAIByDifficulty(difficulty);
        defaultInput = AppleAI.CreateAI(this, AIType);
    }
}
