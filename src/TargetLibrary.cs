using System.Collections.Generic;
using UnityEngine;

public class TargetLibrary
{

    public static Vector3 TargetAwayFromPlayer(Unit caster, float jitterRange)
    {
        // This mirrors the player's position through the caster, so the target is as far beyond us
        // as the player is. The jitter is only positive on x and z.
        return caster.transform.position + (caster.transform.position - Main.player.GetPosition()) + new Vector3(Random.value, 0, Random.value) * jitterRange;
    }

    public static Vector3 TargetSecondaryForBackstab(Unit caster, float sideRange = 2f)
    {
        Vector3 delta = Main.player.GetPosition() - caster.transform.position;
        // The side is chosen at random each call, so a repeated call can flip which flank is
        // picked.
        return Main.player.GetPosition() + (Vector3.Cross(delta, Vector3.up).normalized * (Random.value < 0.5f ? 1 : -1) * sideRange);
    }

    public static Vector3 PlayerPos()
    {
        return Main.player.GetPosition();
    }

    public static Vector3 MoveToPlayerPos(AIStatus status)
    {
        return status.agent.GetPathingMovement(Main.player.transform);
    }

    /// <summary>
    /// The buffer is a dead band: between 5.67 and 6.33 units this returns zero, which stops
    /// jittering around the exact range.
    /// </summary>
    public static Vector3 StayAtRange(AIStatus status, float range = 6f, float buffer = 0.33f)
    {
        float dist = Vector3.Distance(Main.player.GetPosition(), status.caster.transform.position);
        if(dist > range + buffer)
        {
            return MoveToPlayerPos(status);
        }
        else if(dist < range - buffer)
        {
            // Retreats one unit straight away from the player. If the caster is on the player's
            // position, the normalize gives zero and the target is the caster's own spot.
            return status.agent.GetPathingMovement(status.caster.transform.position + (status.caster.transform.position - PlayerPos()).normalized);
        }
        else
        {
            return Vector3.zero;
        }
    }

    public static Vector3 SurroundPressureVector(Unit caster)
    {
        // This list can include the caster itself, which is why it is skipped below.
        List<Unit> allies = Main.FilterEnemiesByDistance(caster.transform.position, 30f);
        Vector3 total = Vector3.zero;
        // We sum up the vectors to every single other ally. These summed vectors have magnitude proportional to closeness, 
        // and so sum up to an overal vector proportional to crowdedness near a direction.
        foreach(Unit other in allies)
        {
            if(other != caster)
            {
                // Dividing by the squared distance gives a vector pointing away from each ally with
                // a length of one over the distance. A co-located ally would divide by zero.
                total += (caster.transform.position - other.transform.position) / (caster.transform.position - other.transform.position).sqrMagnitude;
            }
        }
        return total.normalized;   
    }

    public static Vector3 SurroundMovementVector(AIStatus status)
    {
        Vector3 crowd = SurroundPressureVector(status.caster);
        
        // We calculate a perpendicular axis from the direction between the two and the player
        Vector3 axis = Vector3.Cross(status.caster.transform.position - Main.player.GetPosition(), Vector3.up).normalized;

        // We dot it with the perpendicular axis, to leave a vector along that axis, leaving room in the crowd to score positive
        return Vector3.Dot(crowd, axis) * axis;
    }

    public static Vector3 StayAtRangeSurround(AIStatus status, float range = 6f, float buffer = 0.33f)
    {
        Vector3 fromRange = StayAtRange(status, range, buffer);
        // Range correction has priority; circling only happens while inside the dead band.
        if (fromRange.magnitude > 0f)
        {
            return fromRange;
        }
        Vector3 fromSurround = SurroundMovementVector(status);
        // A threshold of 0.15 ignores weak sideways pressure, which prevents drift when allies are
        // balanced.
        if (fromSurround.magnitude > 0.15f)
        {
            return status.agent.GetPathingMovement(status.caster.transform.position + fromSurround.normalized);
        }
        else
        {
            return Vector3.zero;
        }
    }

    public static Vector3 TargetPlayerWithJitter(float jitterRange)
    {
        
        // This command just boosts from Attack, by allowing to jitter the target exclusively on the horizonal plane
        Vector3 delta = new Vector3(Random.value, 0, Random.value);
        return Main.player.GetPosition() + delta * jitterRange;
    }

    public static Vector3 GetClosestPathable(Unit caster, Vector3 pos)
    {
        return Pathing.instance.GetClosestPoint(pos, caster.GetCollisionAgent().GetColliderRadius()).pos;
    }

    public static bool CheckStraightPathToPlayer(Unit caster, float distance)
    {
        // Checks only a fixed-length stretch toward the player, not the whole way to them.
        return Pathing.DirectPathIsPathable(caster.transform.position, caster.transform.position + (Main.player.GetPosition() - caster.transform.position).normalized * distance, caster.GetCollisionAgent().GetColliderRadius());
    }

    public static Vector3 TargetPlayer(float timeHorizon)
    {
        // This targeting command returns the player's expected position
        return Main.player.GetPosition() + Main.player.GetExpectedTravel(timeHorizon);
    }

    /// <summary>
    /// Fans out alternately clockwise and counter-clockwise from the start direction. Each step is
    /// 180/(n-1) degrees, so n=5 gives 45° steps, and the last pair meets behind the caster. n=1
    /// divides by zero.
    /// </summary>
    public static Vector3 TryDirections(Unit caster, Vector3 startPos, int numDirectionsEachSide, float distance)
    {
        Vector3 clockwiseDir = (startPos - caster.transform.position).normalized;
        Vector3 counterClockwiseDir = clockwiseDir;
        float angleInc = 180f / (numDirectionsEachSide - 1);
        float radius = caster.GetCollisionAgent().GetColliderRadius();
        for(int ii = 0; ii < numDirectionsEachSide; ii++)
        {
            Vector3 clockwiseStart = caster.transform.position + clockwiseDir * distance;
            Vector3 counterClockwiseStart = caster.transform.position + counterClockwiseDir * distance;
            bool clockwiseHasNoHoles = Pathing.DirectPathHasNoHoles(caster.transform.position, clockwiseStart, radius);
            bool counterClockwiseHasNoHoles = Pathing.DirectPathHasNoHoles(caster.transform.position, counterClockwiseStart, radius);
            if(clockwiseHasNoHoles)
            {
                // The clockwise candidate wins ties, so it is preferred at each angle.
                return clockwiseStart;
            }
            if(counterClockwiseHasNoHoles)
            {
                return counterClockwiseStart;
            }
            clockwiseDir = Quaternion.Euler(0f, angleInc, 0f) * clockwiseDir;
            counterClockwiseDir = Quaternion.Euler(0f, -angleInc, 0f) * counterClockwiseDir;
        }
        // Falls back to the untested start position if every direction has holes.
        return startPos;
    }
}
