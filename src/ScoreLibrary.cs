using UnityEngine;

public class ScoreLibrary
{
    public static float AttackScore(Unit caster, float weight, float primaryTravelDistance)
    {
        // Don't attack if it's not our turn, or if there are walls blocking our path to the player
        if(!caster.PrimaryAction.ReadyOrChannel() || !TargetLibrary.CheckStraightPathToPlayer(caster, primaryTravelDistance))
        {
            return -1f;
        } 
        // If we can be parried and the player is able to parry, the first entry is 0, which halves
        // the score to 0.25 at weight 0.5.
        return AIScore.Score(weight, new AIScoreEntry(1f, caster.CanBeParried() ? Main.player.CanParry() ? 0 : 1 : 1), new AIScoreEntry(1f, 1f));
    }

    public static float AttackScoreNoCombo(Unit caster, float weight, float primaryTravelDistance)
    {
        // Don't attack if we're in combo
        if(caster.CurrentAction == caster.SecondaryAction)
        {
            return -1f;
        }
        return AttackScore(caster, weight, primaryTravelDistance);
    }

    /// <summary>
    /// Returns the full weight only when danger is at most 0.1s away and the player is within
    /// range; otherwise it returns -1.
    /// </summary>
    public static float AvoidDangerScore(Unit caster, float weight, float distance = 3f)
    {
        // We check the time to danger and not just canparry, because it would be dumb to parry at a range from which we couldn't land the hit anyways
        if(Main.player.TimeToDanger() <= 0.1f && Vector3.Distance(caster.transform.position, Main.player.GetPosition()) < distance)
        {
            return weight;
        }
        return -1f;
    }

    public static float AdvancedAvoidDangerScore(Unit caster, float weight, float distance = 3f)
    {
        // We check the time to danger and not just canparry, because it would be dumb to parry at a range from which we couldn't land the hit anyways
        if(Main.player.AdvancedTimeToDanger() <= 0.1f && Vector3.Distance(caster.transform.position, Main.player.GetPosition()) < distance)
        {
            return weight;
        }
        return -1f;
    }

    private static float ParryScoreInternal(Unit caster, float weight, float timeToDanger)
    {
        // The 0.1s margin makes the parry start while at least that much parry time remains when
        // the hit lands.
        if(caster.PrimaryAction.ReadyOrChannel() && timeToDanger < caster.parryDuration - 0.1f && Main.player.CanBeParried() && Vector3.Distance(caster.transform.position, Main.player.GetPosition()) < 3f)
        {
            return weight;
        }
        return -1f;
    }

    public static float ParryScore(Unit caster, float weight)
    {
        return ParryScoreInternal(caster, weight, Main.player.TimeToDanger());
    }

    public static float AdvancedParryScore(Unit caster, float weight)
    {
        return ParryScoreInternal(caster, weight, Main.player.AdvancedTimeToDanger());
    }

    public static float AlwaysHoldAttackScore(Unit caster, float weight)
    {
        // We want to just check if we are in the right action stage type
        if(!caster.PrimaryAction.CheckStageType(ActionStage.Type.Hold))
        {
            return -1f;
        }
        // The inverse of AttackScore: holding is rewarded while the player could parry an attack
        // we release.
        return AIScore.Score(weight, new AIScoreEntry(1f, caster.CanBeParried() ? Main.player.CanParry() ? 1 : 0 : 1), new AIScoreEntry(1f, 1f));
    }

    public static float HoldAttackScore(Unit caster, float weight)
    {
        // We want to just check if we are in the right action stage type
        if(!caster.PrimaryAction.CheckStageType(ActionStage.Type.Hold) || Random.value >= 0.98f)
        {
            return -1f;
        }
        return AIScore.Score(weight, new AIScoreEntry(1f, caster.CanBeParried() ? Main.player.CanParry() ? 1 : 0 : 1), new AIScoreEntry(1f, 1f));
    }

    public static float HoldAttackScoreShorter(Unit caster, float weight)
    {
        // We want to just check if we are in the right action stage type
        if(!caster.PrimaryAction.CheckStageType(ActionStage.Type.Hold) || Random.value >= 0.97f)
        {
            return -1f;
        }
        return AIScore.Score(weight, new AIScoreEntry(1f, Main.player.CanParry() ? 1 : 0));
    }

    public static float MoveToPlayerScore(AIStatus status, float weight)
    {
        // We reward moving to the player a lot more when further away, with a lower boundary starting at like 4f
        return AIScore.Score(weight, new AIScoreEntry(1f, CurveLibrary.Linear(Vector3.Distance(status.caster.transform.position, Main.player.GetPosition()), 0.25f, -1f)));
    }

    public static float StayAtRangeScore(AIStatus status, float weight)
    {
        // We reward staying at range more when the player is close to danger, but we don't want it attached to a dangerous action
        return AIScore.Score(weight, new AIScoreEntry(1f, CurveLibrary.Linear(status.caster.TimeToDanger() - Main.player.TimeToDanger(), 3f, 0f)));
    }
}
