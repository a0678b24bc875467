/*
 * Maps AI types to difficulty tiers and back, and builds each type's input source from scored
 * strategies. CreateAIHelper pairs command builders with score functions as Strategy objects and
 * hands a per-type subset to a Behavior, which on each think acts on the highest scorer. A score
 * of -1 makes a strategy unselectable, because Behavior starts its best score at -1 and only takes
 * strictly higher ones.
 */
using System;
using UnityEngine;

// This class gets a behavior from a value
public class AppleAI
{
    /// <summary>
    /// Grouped by tier: the first three are tiers 0 to 2, the next three tier 3 and the last three
    /// tier 4.
    /// </summary>
    public enum Type
    {
        Dead,
        Training,
        Basic,

        Holder,
        Aggressive,
        Parry,

        Beast,
        Followup,
        Duelist
    }
    /// <summary>
    /// Training and any value not listed fall to the default, so they report tier 1.
    /// </summary>
    public static int GetDifficulty(Type AIType)
    {
        switch(AIType)
        {
            case Type.Dead:
                return 0;
            case Type.Basic:
                return 2;
            case Type.Holder:
            case Type.Aggressive:
            case Type.Parry:
                return 3;
            case Type.Beast:
            case Type.Followup:
            case Type.Duelist:
                return 4;
            default:
                return 1;
        }
    }

    /// <summary>
    /// Inverse of GetDifficulty for tiers 0, 2, 3 and 4; 1 and any other integer, such as 5 or -1,
    /// yield Training.
    /// </summary>
    public static Type GetAIByDifficulty(int difficulty)
    {
        switch(difficulty)
        {
            case 0:
                return Type.Dead;
            case 2:
                return Type.Basic;
            case 3:
                // Two independent draws: below 0.33 gives Holder, otherwise a second draw splits
                // the remaining 67% evenly, about 33.5% each; tier 4 works the same way.
                return UnityEngine.Random.value < 0.33f ? Type.Holder : (UnityEngine.Random.value < 0.5f ? Type.Aggressive : Type.Parry);
            case 4:
                return UnityEngine.Random.value < 0.33f ? Type.Beast : (UnityEngine.Random.value < 0.5f ? Type.Followup : Type.Duelist);
            default:
                return Type.Training;
        }
    }

    /// <summary>
    /// Aims away from the player, at the caster mirrored past itself with up to 0.1 of jitter on x
    /// and z; TryDirections then sweeps 45-degree steps, five per side, for a hole-free path of the
    /// secondary's travel distance.
    /// </summary>
    private static Command DefensiveSecondary(Unit caster)
    {
        return new Command(Command.Type.Secondary, TargetLibrary.TryDirections(caster, TargetLibrary.TargetAwayFromPlayer(caster, 0.1f), 5, Apple.secondaryTravelDistance));
    }
    /// <summary>
    /// Returns the weight only when the secondary is ready, the player's danger time is at most 0.1
    /// and they are within 3 units.
    /// </summary>
    private static float DefensiveSecondaryScore(Unit caster, float weight)
    {
        if(!caster.SecondaryAction.Ready()) return -1f;
        return ScoreLibrary.AvoidDangerScore(caster, weight, 3f);
    }
    private static float AdvancedDefensiveSecondaryScore(Unit caster, float weight)
    {
        if(!caster.SecondaryAction.Ready()) return -1f;
        return ScoreLibrary.AdvancedAvoidDangerScore(caster, weight, 3f);
    }
    /// <summary>
    /// Aims 2 units to a random side of the player, across the caster-to-player line, so the dash
    /// lands on a flank.
    /// </summary>
    private static Command FakeoutSecondary(Unit caster)
    {
        return new Command(Command.Type.Secondary, TargetLibrary.TryDirections(caster, TargetLibrary.TargetSecondaryForBackstab(caster, 2f), 5, Apple.secondaryTravelDistance));
    }
    private static float FakeoutSecondaryScore(Unit caster, float weight)
    {
        if(!caster.SecondaryAction.Ready()) return -1f;
        return ScoreLibrary.AdvancedAvoidDangerScore(caster, weight, 5f);
    }
    /// <summary>
    /// The score also accepts a secondary in its Execute stage, when it may not be Ready; then this
    /// becomes a primary press at the player.
    /// </summary>
    private static Command AggressiveSecondary(Unit caster)
    {
        if(!caster.SecondaryAction.Ready())
            return new Command(Command.Type.Primary, Main.player.GetPosition());
        return new Command(Command.Type.Secondary, Main.player.GetPosition());
        
    }

    /// <summary>
    /// Returns -1 unless the secondary is ready, channelling or executing, the player is within its
    /// travel distance plus 3, and the straight line to them has no walls; otherwise the flat
    /// weight.
    /// </summary>
    private static float AggressiveSecondaryScore(Unit caster, float weight)
    {
        // We break out of the input if the secondary is not within range
        if((!caster.SecondaryAction.ReadyOrChannel() && !caster.SecondaryAction.CheckStageType(ActionStage.Type.Execute)) || Vector3.Distance(caster.transform.position, Main.player.GetPosition()) > Apple.secondaryTravelDistance + 3f || !Pathing.DirectPathHasNoWalls(caster.transform.position, Main.player.GetPosition(), caster.GetCollisionAgent().GetColliderRadius()))
        {
            return -1f;
        }
        return weight;
    }

    /// <summary>
    /// Adds to the aggressive gates a stunned player, so this dash only chases a stunned target.
    /// </summary>
    private static float FollowupScore(Unit caster, float weight)
    {
        if(AggressiveSecondaryScore(caster, weight) > 0f && Main.player.Stunned())
        {
            return weight;
        }
        return -1f;
    }

    /// <summary>
    /// Acceleration 10 lets the eased control axes move toward the Behavior's axes by at most 10
    /// units per second.
    /// </summary>
    public static InputSource CreateAI(Unit caster, Type type)
    {
        return new EasedInputSource(CreateAIHelper(caster, type), 10f);
    }

    /// <summary>
    /// The trailing true marks a strategy scoredInstantly, so Behavior uses its current score
    /// instead of the delayed one: parries, dodges and holds react at once, while attacks and
    /// movement act on older scores.
    /// </summary>
    public static InputSource CreateAIHelper(Unit caster, Type type)
    {
        // We create the commands
        Strategy attack = new Strategy(() => {return CommandLibrary.Attack(caster);}, () => {return ScoreLibrary.AttackScore(caster, 0.5f, Apple.primaryTravelDistance);});
        Strategy leadingAttack = new Strategy(() => {return CommandLibrary.LeadingAttack(caster, Apple.primaryChannelTime);}, () => {return ScoreLibrary.AttackScore(caster, 0.5f, Apple.primaryTravelDistance);});
        Strategy comboAttack = new Strategy(() => {return CommandLibrary.LeadingAttack(caster, Apple.primaryChannelTime);}, () => {return ScoreLibrary.AttackScoreNoCombo(caster, 0.5f, Apple.primaryTravelDistance);}, true);
        Strategy holdAttack = new Strategy(() => {return CommandLibrary.HoldAttack(caster);}, () => {return ScoreLibrary.AlwaysHoldAttackScore(caster, 0.5f);}, true);
        Strategy holdAttackIrregular = new Strategy(() => {return CommandLibrary.HoldAttack(caster);}, () => {return ScoreLibrary.HoldAttackScore(caster, 0.5f);}, true);
        Strategy holdAttackIrregularShorter = new Strategy(() => {return CommandLibrary.HoldAttack(caster);}, () => {return ScoreLibrary.HoldAttackScoreShorter(caster, 0.5f);}, true);
        Strategy parry = new Strategy(() => {return CommandLibrary.Attack(caster);}, () => {return ScoreLibrary.ParryScore(caster, 0.8f);}, true);
        Strategy advancedParry = new Strategy(() => {return CommandLibrary.Attack(caster);}, () => {return ScoreLibrary.AdvancedParryScore(caster, 0.8f);}, true);
        Strategy defensive = new Strategy(() => {return DefensiveSecondary(caster);}, () => {return DefensiveSecondaryScore(caster, 0.75f);}, true);
        Strategy advancedDefensive = new Strategy(() => {return DefensiveSecondary(caster);}, () => {return AdvancedDefensiveSecondaryScore(caster, 0.75f);}, true);
        Strategy aggressive = new Strategy(() => {return AggressiveSecondary(caster);}, () => {return AggressiveSecondaryScore(caster, 0.7f);});
        Strategy fakeout = new Strategy(() => {return FakeoutSecondary(caster);}, () => {return FakeoutSecondaryScore(caster, 0.75f);}, true);
        Strategy followup = new Strategy(() => {return AggressiveSecondary(caster);}, () => {return FollowupScore(caster, 0.7f);});
        Strategy basicFollow = new Strategy(caster, (AIStatus status) => {return CommandLibrary.MoveToPlayer(status);}, (AIStatus status) => {return ScoreLibrary.MoveToPlayerScore(status, 0.66f);});
        Strategy stayAtRangeStrategy = new Strategy(caster, (AIStatus status) => {return CommandLibrary.StayAtRange(status);}, (AIStatus status) => {return ScoreLibrary.StayAtRangeScore(status, 0.4f);});
        Strategy stayAtRangeSurround = new Strategy(caster, (AIStatus status) => {return CommandLibrary.StayAtRange(status);}, (AIStatus status) => {return ScoreLibrary.MoveToPlayerScore(status, 0.66f);});

        // These are the current behaviors - you can cater these to the different types with switch statements to make distinct AIs
        switch(type)
        {
            case Type.Dead:
                return new DummyInput();
            // The first argument is the reaction delay in think steps of 1/50 s, so 13 lags about
            // 0.26 s and 5 about 0.1 s. Ties go to the earliest strategy; attack scores stay at or
            // below 0.5, while following reaches 0.66 once the player is 8 units away.
            case Type.Basic:
                return new Behavior(13, attack, basicFollow, stayAtRangeStrategy);
            case Type.Holder:
                return new Behavior(10, attack, holdAttackIrregular, stayAtRangeSurround, defensive);
            case Type.Aggressive:
                return new Behavior(10, leadingAttack, basicFollow, aggressive);
            case Type.Parry:
                return new Behavior(10, attack, stayAtRangeSurround, parry);
            case Type.Beast:
                return new Behavior(5, leadingAttack, holdAttackIrregularShorter, basicFollow, aggressive, parry);
            case Type.Followup:
                return new Behavior(5, leadingAttack, holdAttackIrregular, stayAtRangeSurround, advancedDefensive, advancedParry, followup);
            case Type.Duelist:
                return new Behavior(5, comboAttack, holdAttackIrregularShorter, basicFollow, stayAtRangeStrategy, fakeout, parry);
            default:
                return new Behavior(15, attack, basicFollow, holdAttack);
        }
    }
}
