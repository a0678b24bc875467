using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Pear monster unit, has a 3 stage primary action at range causing longer range spike tendril attacks,
/// secondary action that launches a fruit missile and steps back, primary combo that rolls behind user and
/// attacks with a sweep, secondary combo that leaps towards user and smashes ground with stomp attack.
/// </summary>
public class Pear : Unit, ILevelLayerOptions, IGiveAIInfo
{
    PearAI.Type AIType;

    // Parameters of the primary action
    private float primaryChannelTime = .5f;    // parts inside action
    private float primaryExecuteTime = .2f;

    // parameters for primary action travel
    private static float primaryTravelTime = 0.08866667f;   // time to travel, otherwise adds up to original action run time
    /// <summary>
    /// Travel is 0.08866667 s at 10.5 units per second, about 0.93 units, stored as
    /// primaryTravelDistance.
    /// </summary>
    private static float primaryTravelSpeed = 10.5f;
    /// <summary>
    /// Query purposes only. Unit will move this distance during action.
    /// </summary>
    public static float primaryTravelDistance = primaryTravelTime * primaryTravelSpeed;

    /// <summary>
    /// Width of the attack hitboxes
    /// </summary>
    private static float attackWidth = 1.66f;
    /// <summary>
    /// Length of the attack hitboxes
    /// </summary>
    private static float attackLength = 2f;

    /// <summary>
    /// Builds the primary and secondary actions and both combos
    /// </summary>
    protected override void OnFirstTimeLoadForPlay()
    {
        base.OnFirstTimeLoadForPlay();
        ActionComponent travel = new MoveComponent(transform, primaryTravelSpeed, primaryTravelTime, parryDuration, true, true);

        SearchChannelComponent attack = new SearchChannelComponent(this,
            new ObjectPool<Splat>("RectangularAttackSplatDark", 5), new RectangularSearchArea(attackWidth, attackLength), .2f, true);
        // This dark search deals 1 damage at the first execute stage and is then passed to the
        // main hit as a linked search.
        SearchExecuteComponent hitSearch = new SearchExecuteComponent(attack, new ActionEffect[]{ new DamageEffect(0, 1) }, null, .2f, true, true, true, SearchExecuteComponent.Type.Regular);

        SearchChannelComponent attackOut = new SearchChannelComponent(this,
            new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(attackWidth, attackLength), 1f, true);
        // The main hit deals 2 damage and carries hitSearch as a linked component, so both areas
        // are tied to one strike.
        ActionComponent hit = new SearchExecuteComponent(attackOut, new ActionEffect[]{ new DamageEffect(0, 2) }, new SearchExecuteComponent[]{ hitSearch }, 1f, true, true, true, SearchExecuteComponent.Type.Regular);

        AnimationTriggerComponent channelAttack = new AnimationTriggerComponent(this, "Channel", true, -1);

        AnimationTriggerComponent channel = new AnimationTriggerComponent(this, "Walk", false, -1);
        // Idle fires after primaryTravelTime, so walking stops when the travel does, partway
        // through the first channel half.
        AnimationTriggerComponent stop = new AnimationTriggerComponent(this, "Idle", false, primaryTravelTime);

        AnimationTriggerComponent attackTrigger = new AnimationTriggerComponent(this, "Attack", true, -1);

        // Primary action
        PrimaryAction = new Action(this, new ActionStage[] {
            new ActionStage(ActionStage.Type.Channel, primaryChannelTime / 2, new ActionComponent[]{ travel, attack, channelAttack, channel, stop }),
            new ActionStage(ActionStage.Type.Channel, primaryChannelTime / 2, new ActionComponent[]{ attackOut }),
            new ActionStage(ActionStage.Type.Hold, .25f, null),
            new ActionStage(ActionStage.Type.Execute, primaryExecuteTime / 2, new ActionComponent[]{ hitSearch, attackTrigger }),
            new ActionStage(ActionStage.Type.Execute, primaryExecuteTime / 2, new ActionComponent[]{ hit }),
            new ActionStage(ActionStage.Type.Cooldown, .66f, null)
        });

        // Secondary action, missile launch and back step
        MissileComponent[] missileComponents = new MissileComponent[] { new DelayedExplosionMissileComponent(new ObjectPool<AnimatedEffect>(
                        "PearSecondaryMissileImpact", 5), 0, 17, .05f, new CircularSearchArea(1.5f), false) };
        AnimationTriggerComponent missileTrigger = new AnimationTriggerComponent(this, "Missile", false, -1);
        // The missile carries a delayed explosion with a 1.5 unit circular area that fires on
        // impact.
        ActionComponent launch = new LaunchMissileComponent(this, new ObjectPool<Missile>("PearSecondaryMissile", 5), missileComponents, 10f, 8f, 0, false, true);
        // Negative speed moves the unit backwards, covering secondaryMoveDistance in
        // secondaryMoveTime: 2.5 / 0.15 is about 16.7 units per second.
        ActionComponent backStep = new MoveComponent(transform, -(secondaryMoveDistance / secondaryMoveTime), secondaryMoveTime, 0, true, false);

        SecondaryAction = new Action(this, new ActionStage[] {
            new ActionStage(ActionStage.Type.Execute, secondaryDelay, new ActionComponent[]{ missileTrigger }),
            new ActionStage(ActionStage.Type.Execute, secondaryMoveTime, new ActionComponent[]{ launch, backStep }),
            new ActionStage(ActionStage.Type.Cooldown, 4.5f, null)
        });

        // Primary combo, roll behind and sweep
        ActionComponent roll = new MoveComponent(transform, primaryComboMoveDistance / primaryComboMoveTime, primaryComboMoveTime, 0, false, true);
        AnimationTriggerComponent backAttackStart = new AnimationTriggerComponent(this, "BackAttack", true, -1);
        AnimationTriggerComponent backAttackEnd = new AnimationTriggerComponent(this, "BackAttack", false, -1);
        SearchExecuteComponent sweepArea = new SearchExecuteComponent(this, new ObjectPool<Splat>("PearSweepSplat", 5),
            new SectorSearchArea(3f, 180f), null, null, 1f, true, false, false, SearchExecuteComponent.Type.Fixed);
        SearchExecuteComponent sweep = new SearchExecuteComponent(sweepArea, new ActionEffect[]{ new DamageEffect(25f, 1) }, null, 1f, true, true, true, SearchExecuteComponent.Type.Regular);
        // The unit turns 180 degrees at the roll so the sweep faces the player; turnBack restores
        // the facing when the sweep lands.
        SetFacingDirectionComponent turnAround = new SetFacingDirectionComponent(this, 180f, false);
        SetFacingDirectionComponent turnBack = new SetFacingDirectionComponent(this, 180f, true);

        PrimaryCombo = new Action(this, new ActionStage[] {
            new ActionStage(ActionStage.Type.Execute, primaryComboMoveTime, new ActionComponent[]{ roll, backAttackStart, backAttackEnd, turnAround }),
            new ActionStage(ActionStage.Type.Execute, primaryComboReadyTime, new ActionComponent[]{ sweepArea }),
            new ActionStage(ActionStage.Type.Execute, primaryComboSweepTime, new ActionComponent[]{ sweep, turnBack })
        });

        // Secondary combo, leap and stomp
        SearchChannelComponent leapArea = new SearchChannelComponent(this, new ObjectPool<Splat>("PearLeapAttackSplat", 5), new CircularSearchArea(2f), 1f, false);
        ActionComponent stomp = new SearchExecuteComponent(leapArea, new ActionEffect[]{ new DamageEffect(15f, 2) }, null, 1f, false, true, true, SearchExecuteComponent.Type.Regular);
        // The leap speed is 4 / 0.33, about 12.1 units per second, covering
        // secondaryComboJumpDistance during the jump stage.
        ActionComponent leap = new MoveComponent(transform, secondaryComboJumpDistance / secondaryComboJumpTime, secondaryComboJumpTime, 0, true, true);
        ActionComponent jump = new JumpComponent(this, 3f);
        // Invulnerability covers the jump stage only, not the preparation or the stomp.
        ActionComponent invulnerability = new AddInvulnerabilityComponent(this, secondaryComboJumpTime);
        AnimationTriggerComponent jumpStart = new AnimationTriggerComponent(this, "Jump", true, -1);
        AnimationTriggerComponent jumpEnd = new AnimationTriggerComponent(this, "Jump", false, -1);
        // FinishJump fires 0.01 s before the stomp stage ends so the landing animation starts
        // inside the stage.
        AnimationTriggerComponent finishJump = new AnimationTriggerComponent(this, "FinishJump", true, secondaryComboExecuteTime - .01f);

        SecondaryCombo = new Action(this, new ActionStage[] {
            new ActionStage(ActionStage.Type.Execute, secondaryComboPrepareTime, new ActionComponent[]{ jumpEnd, jumpStart }),
            new ActionStage(ActionStage.Type.Execute, secondaryComboJumpTime, new ActionComponent[]{ leap, jump, invulnerability, leapArea }),
            new ActionStage(ActionStage.Type.Execute, secondaryComboExecuteTime, new ActionComponent[]{ stomp, finishJump })
        });

        usePrimaryCombo = true;
        useSecondaryCombo = true;
    }

    private float secondaryMoveTime = .15f;    // time of the back step

    /// <summary>
    /// Distance moved backwards during the secondary action
    /// </summary>
    public static float secondaryMoveDistance = 2.5f;       // back travel
    private float secondaryDelay = .25f;

    /// <summary>
    /// Uses primary action
    /// </summary>
    protected override void ActivatePrimaryAction()
    {
        base.ActivatePrimaryAction();
        Vector3 dir = (CurrentInput.GetActionTarget() - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
        // The attack area is placed 2.5 units ahead of the unit, giving this primary action its
        // longer reach.
        PrimaryAction.Activate(dir * 2.5f, dir);
    }

    /// <summary>
    /// Parameters for primary combo
    /// </summary>
    public static float primaryComboMoveDistance = 3.125f;   // distance it will move with combo, should travel less distance than approaching user
    private float primaryComboMoveTime = .33f;  // time moving during combo
    private float primaryComboReadyTime = .25f;  // time readying between movement and attack
    private float primaryComboSweepTime = .2f;
    /// <summary>
    /// Creates the AI and sets the animation speeds to match the action times.
    /// </summary>
    protected override void OnLoadForPlay()
    {
        // The AI has to exist before base setup runs, since base loading may read defaultInput.
        defaultInput = PearAI.CreateAI(this, AIType);
        base.OnLoadForPlay();
        animations.SetAnimationTime("ChannelSpeed", primaryChannelTime, true);
        animations.SetAnimationTime("AttackSpeed", primaryExecuteTime, true);

        animations.SetAnimationTime("MissileSpeed", secondaryDelay, false);

        // Jump and jump attack speeds use the mean of jump and prepare time: (0.33 + 0.2) / 2 =
        // 0.265 s.
        animations.SetAnimationTime("JumpSpeed", (secondaryComboJumpTime + secondaryComboPrepareTime) / 2, true);
        animations.SetAnimationTime("JumpAttackSpeed", (secondaryComboJumpTime + secondaryComboPrepareTime) / 2, true);
        animations.SetAnimationTime("JumpAttackSpeed", secondaryComboPrepareTime, false);

        animations.SetAnimationTime("BackRollSpeed", primaryComboMoveTime, true);
        animations.SetAnimationTime("BackRollSpeed", primaryComboMoveTime, false);
        animations.SetAnimationTime("BackReadySpeed", primaryComboReadyTime, true);
        animations.SetAnimationTime("BackAttackSpeed", primaryComboSweepTime, true);
    }

    /// <summary>
    /// Uses secondary action
    /// </summary>
    protected override void ActivateSecondaryAction()
    {
        base.ActivateSecondaryAction();
        Vector3 dir = (CurrentInput.GetActionTarget() - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
        SecondaryAction.Activate(dir * .9f, dir);
    }

    /// <summary>
    /// Time it takes to get to the second jump position
    /// </summary>
    private float secondaryComboJumpTime = .33f;
    private float secondaryComboExecuteTime = .2f;

    /// <summary>
    /// Time it takes to prepare after jump.
    /// </summary>
    private float secondaryComboPrepareTime = .2f;
    public static float secondaryComboJumpDistance = 4.0f;

    /// <summary>
    /// Primary combo, rolls behind and attacks with a sweep
    /// </summary>
    protected override void ActivatePrimaryCombo()
    {
        base.ActivatePrimaryCombo();
        // The combo aims opposite the last facing, so the roll and the origin point go behind the
        // unit.
        PrimaryCombo.Activate(-actionFacing * .5f, -actionFacing);
    }

    /// <summary>
    /// Secondary combo, pear leaps towards player and attacks either land or around.
    /// </summary>
    protected override void ActivateSecondaryCombo()
    {
        base.ActivateSecondaryCombo();
        // The leap attack origin is 7.5 units ahead along the current facing.
        SecondaryCombo.Activate(actionFacing * 7.5f, actionFacing);   // Long Leap towards player and attack
    }

    #region Level options
    /// <summary>
    /// Option 0 is reserved for player control, so AI enum values sit one place higher in the
    /// option list.
    /// </summary>
    private const int AI_OFFSET = 1;

    /// <summary>
    /// Returns a list of all AI types
    /// </summary>
    public string[] GetOptions()
    {
        string[] names = System.Enum.GetNames(typeof(PearAI.Type));
        string[] options = new string[names.Length + 1];
        options[0] = "Player";
        for (int i = 0; i < names.Length; i++)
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
        AIType = (PearAI.Type)(option - AI_OFFSET);
    }
    #endregion

    public float TimeToDanger()
    {
        if (PrimaryAction.Ready())                  // primary action is assumed to be the main attack
        {
            // Pear counts danger from the channel end alone, with no ready time added; from idle
            // that is 0.25 + 0.25 = 0.5 s.
            return PrimaryAction.GetMaxTime(ActionStage.Type.Channel);
        }
        else if (PrimaryAction.ReadyOrChannel() || PrimaryAction.CheckStageType(ActionStage.Type.Hold))
        {
            return PrimaryAction.GetTime(ActionStage.Type.Channel);
        }
        else
        {
            return PrimaryAction.GetTime(ActionStage.Type.Cooldown) + PrimaryAction.GetMaxTime(ActionStage.Type.Channel);
        }
    }
    public float AdvancedTimeToDanger()
    {
        // During the leap combo, danger comes 0.2 s before its execute time runs out, clamped at
        // zero, and the smaller estimate wins.
        return Mathf.Min(TimeToDanger(), SecondaryCombo.CheckStageType(ActionStage.Type.Execute) ?
            Mathf.Max(0, SecondaryCombo.GetTime(ActionStage.Type.Execute) - 0.2f) : Mathf.Infinity);
    }
    public bool CanParry()
    {
        // Pear attacks can never be parried, and Pear itself never parries.
        return false;
    }
    public bool CanBeParried()
    {
        return false;
    }
    public override int GetAIDifficulty()
    {
        return PearAI.GetDifficulty(AIType);
    }

    public override void SetAI(int difficulty)
    {
        AIType = PearAI.GetAIByDifficulty(difficulty);
        defaultInput = PearAI.CreateAI(this, AIType);
    }
}
