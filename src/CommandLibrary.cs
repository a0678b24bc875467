/*
 * Builds Commands for strategies: attacks aim at the player's current or predicted position and
 * become a zero movement when the primary is neither ready nor channelling, while movement
 * commands take their vectors from TargetLibrary pathing helpers.
 */
using System;
using UnityEngine;

public class CommandLibrary
{
    public static Command Attack(Unit caster)
    {
        if(!caster.PrimaryAction.ReadyOrChannel()) return new Command(Command.Type.Movement, Vector3.zero);
        return new Command(Command.Type.Primary, TargetLibrary.PlayerPos());
    }

    public static Command LeadingAttack(Unit caster, float timeHorizon)
    {
        if(!caster.PrimaryAction.ReadyOrChannel()) return new Command(Command.Type.Movement, Vector3.zero);
        return new Command(Command.Type.Primary, TargetLibrary.TargetPlayer(timeHorizon));
    }

    /// <summary>
    /// With no readiness check it always presses primary; the hold scores return -1 outside the
    /// primary's Hold stage.
    /// </summary>
    public static Command HoldAttack(Unit caster)
    {
        // We just want this command to always hold 
        return new Command(Command.Type.Primary, TargetLibrary.PlayerPos());
    }

    public static Command MoveToPlayer(AIStatus status)
    {
        return new Command(Command.Type.Movement, TargetLibrary.MoveToPlayerPos(status));
    }

    public static Command StayAtRange(AIStatus status)
    {
        return new Command(Command.Type.Movement, TargetLibrary.StayAtRange(status));
    }

    public static Command StayAtRangeSurround(AIStatus status)
    {
        return new Command(Command.Type.Movement, TargetLibrary.StayAtRangeSurround(status));
    }
}
