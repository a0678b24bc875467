/*
 * Checks the rules under the jobs one piece at a time. Timers, the priority queue, search areas,
 * pathing, actions, transfer charge, parries, stuns, pushing, the missile, the level clock,
 * unloading and AI behaviour are each tested on their own. Some tests build objects directly and
 * step the engine with Host.RunFrame, which sets the frame time. Others start a level through Play
 * and drive it frame by frame. Attacker is a minimal IParryable that reports the direction its hit
 * travels and counts how often it was parried.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the jobs rest on.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Stands in as an attacker whose hit direction can be set, and counts the calls to GetParried.
    /// </summary>
    private class Attacker : IParryable
    {
        public Vector3 direction;
        public int parried;
        public Vector3 GetParryDirection() { return direction; }
        public void GetParried() { parried++; }
    }

    [Fact]
    public void TimersCountSecondsDownAndKeepWhatWentPastZero()
    {
        Level.Build();
        // A 0.1 s frame gives the timer below a known frame time.
        Host.RunFrame(0.1f);
        Timer timer = new Timer(2);
        Assert.False(timer.done);
        timer.TimerUpdate(2);
        // The expected 1.8 is 2 less 2 × 0.1, and the ratio 0.9 is 1.8 / 2.
        Play.Near(1.8f, timer.GetTime(), 0.0001f);
        Play.Near(0.9f, timer.GetTimeRatio(), 0.0001f);
        // 1.8 - 1.85 goes 0.05 below zero. The time reads 0, and the 0.05 is kept as the
        // remainder.
        timer.AddTime(-1.85f);
        Assert.True(timer.done);
        Assert.Equal(0, timer.GetTime());
        Play.Near(0.05f, timer.GetRemainder(), 0.0001f);

        timer.Activate(false);
        Assert.Equal(2, timer.GetTime());
        // Added time is not capped at the duration: 2 + 1.5 reads 3.5.
        timer.AddTime(1.5f);
        Assert.Equal(3.5f, timer.GetTime());
        timer.Complete();
        Assert.True(timer.done);
        // The second argument 0 gives a timer that starts done.
        Assert.True(new Timer(1, 0).done);

        Interrupt stun = new Interrupt("Stun", 0.25f);
        Assert.True(stun.Update());
        // After a further 0.2 s frame, the 0.25 s stun's Update is expected to report false.
        Host.RunFrame(0.2f);
        Assert.False(stun.Update());
    }

    [Fact]
    public void ThePriorityQueueServesTheHighestFirstTheEarlierAmongEqualsAndRemovesByMatch()
    {
        PriorityQueue<string> queue = new PriorityQueue<string>();
        queue.Add("parry", 1);
        queue.Add("stun", 100);
        queue.Add("stun2", 100);
        queue.Add("parried", 0);
        // Between the two items at priority 100, the one added first comes out first.
        Assert.Equal("stun", queue.Peek());
        Assert.True(queue.Contains(item => item == "parried"));

        List<string> asked = new List<string>();
        List<string> removed = new List<string>();
        // The match test is asked of every item in priority order, including those after a match.
        queue.Remove(item => { asked.Add(item); return item.StartsWith("stun"); }, item => removed.Add(item + queue.Count));
        Assert.Equal(new[] { "stun", "stun2", "parry", "parried" }, asked);
        // Each removal callback appends the count it sees. Both see 2, so both matches were taken
        // out of the queue before either callback ran.
        Assert.Equal(new[] { "stun2", "stun22" }, removed);
        Assert.Equal("parry", queue.Peek());
    }

    [Fact]
    public void SearchAreasFindTheUnitsInTheirShapeAndGrowWithTheRatio()
    {
        Unit[] units = Play.Start("Apple:Player@0,0", "Apple:Dead@0,2", "Apple:Dead@2,0", "Apple:Dead@0,-2", "Apple:Dead@1,4",
            "Apple:Dead@-1,2.6", "Apple:Dead@2,2");
        Vector3 ahead = Vector3.forward;

        // The units lie 0, 2, 2, 2, 4.12, 2.79 and 2.83 from the centre, so four fall within 2.5.
        // At ratio 0.5 the radius is 1.25, leaving only the unit at the centre.
        Assert.Equal(4, new CircularSearchArea(2.5f).GetTargets(Vector3.zero, Vector3.zero, 1).Count);
        Assert.Equal(new[] { units[0] }, new CircularSearchArea(2.5f).GetTargets(Vector3.zero, Vector3.zero, 0.5f));
        // Facing +z, the unit at (-1,2.6) lies about 21° off ahead and is found, while the one at
        // (2,2) at 45° is not. Assert.Equal also fixes the order of the returned list.
        Assert.Equal(new[] { units[1], units[5], units[0] }, new SectorSearchArea(3, Mathf.Deg2Rad * 60).GetTargets(Vector3.zero, ahead, 1));
        // Six units are found: all except the one at (1,4), which lies 4.12 away, beyond the range
        // of 3.
        Assert.Equal(6, new SectorSearchArea(3, 180f).GetTargets(Vector3.zero, ahead, 1).Count);
        // A rectangle one unit wide and three long ahead holds only (0,0) and (0,2). At ratio 0.5,
        // (0,2) drops out.
        Assert.Equal(new[] { units[1], units[0] }, new RectangularSearchArea(1, 3).GetTargets(Vector3.zero, ahead, 1));
        Assert.Equal(new[] { units[0] }, new RectangularSearchArea(1, 3).GetTargets(Vector3.zero, ahead, 0.5f));

        Splat splat = new ObjectPool<Splat>("RectangularAttackSplat", 1).Give();
        // The splat takes its facing from the fourth argument, and its sprite length equals the
        // rectangle's length of 3.
        new RectangularSearchArea(1, 3).PlaceSplat(splat, new Vector3(1, 0, 1), ahead, Vector3.right, null);
        Assert.True(splat.transform.position == new Vector3(1, 0, 2));
        Assert.True(splat.transform.forward == Vector3.right);
        Assert.Equal(3, splat.GetComponent<SpriteRenderer>().size.y);
    }

    [Fact]
    public void PathingKeepsToTheGroundAndGoesAroundWalls()
    {
        Unit[] units = Play.Start("Apple:Player@-5,0", "Apple:Dead@6,0");
        Assert.True(Pathing.IsPathable(Vector3.zero, 0.5f));
        Assert.True(Pathing.IsPathable(new Vector3(2, 0, 0), 0.5f));
        // For radius 0.5, ground stops between x = 2 and x = 2.1 along the z = 0 line.
        Assert.False(Pathing.IsPathable(new Vector3(2.1f, 0, 0), 0.5f));
        Assert.False(Pathing.IsPathable(new Vector3(11, 0, 0), 0.5f));
        // A wall blocks the straight line along z = 0, but the parallel line at z = 2 is clear.
        Assert.False(Pathing.DirectPathHasNoWalls(Vector3.zero, new Vector3(6, 0, 0), 0.5f));
        Assert.True(Pathing.DirectPathHasNoWalls(new Vector3(0, 0, 2), new Vector3(6, 0, 2), 0.5f));
        Assert.False(Pathing.DirectPathHasNoHoles(Vector3.zero, new Vector3(12, 0, 0), 0.5f));
        Assert.True(Pathing.DirectPathIsPathable(Vector3.zero, new Vector3(9, 0, 9), 0.5f));
        // The closest pathable point to (3,0,0) lies exactly one unit away from it.
        Play.Near(1, Vector3.Distance(Pathing.instance.GetClosestPoint(new Vector3(3, 0, 0), 0.5f).pos, new Vector3(3, 0, 0)), 0.001f);

        PathingAgent agent = new PathingAgent(0.5f, units[1].GetCollisionAgent());
        // With the way clear to (6,0,4), the movement is the unit step straight along +z.
        Assert.True(agent.GetPathingMovement(new Vector3(6, 0, 4)) == Vector3.forward);
        // Toward the player behind the wall, the step is still of unit length, but it turns more
        // than 0.3 into z, and the short move it gives stays pathable.
        Vector3 around = agent.GetPathingMovement(units[0].transform);
        Play.Near(1, around.magnitude, 0.001f);
        Assert.True(Mathf.Abs(around.z) > 0.3f);
        Assert.True(Pathing.DirectPathIsPathable(units[1].transform.position, units[1].transform.position + around, 0.5f));
    }

    [Fact]
    public void ActionsCancelOnAReleasedChannelFireEarlyFromHoldAndHandOnLeftoverTime()
    {
        Unit[] units = Play.Start("Apple:Player@0,-5", "Apple:Dead@0,-2");
        Unit player = units[0];
        Level.PointAt(0, -2);
        Play.Frames(5, "Mouse0");
        // Releasing the primary after five frames, while still channelling, cancels it. The action
        // goes to cooldown without hitting, and the target keeps full health 30 frames later.
        Play.Frames(1);
        Assert.Equal("idle", Level.Stage(player));
        Assert.True(player.PrimaryAction.CheckStageType(ActionStage.Type.Cooldown));
        Assert.True(player.PrimaryAction.WasCanceled());
        Play.Frames(30);
        Assert.Equal(3, Level.HealthOnBar(units[1]));

        // Seventeen frames of holding reach the hold stage. Releasing then fires the attack on the
        // next frame.
        Play.Frames(17, "Mouse0");
        Assert.Equal("Primary:Hold", Level.Stage(player));
        Play.Frames(1);
        Assert.Equal("Primary:Execute", Level.Stage(player));

        Action action = new Action(player, new ActionStage(ActionStage.Type.Execute, 0.03f), new ActionStage(ActionStage.Type.Cooldown, 0.5f));
        action.Activate(Vector3.zero, Vector3.forward);
        // The 0.05 s frame overshoots the 0.03 s execute stage by 0.02. That leftover comes off
        // the cooldown, giving 0.5 - 0.02 = 0.48.
        Host.RunFrame(0.05f);
        action.Update(true);
        Play.Near(0.48f, action.GetTime(ActionStage.Type.Cooldown), 0.0001f);
        action.Recycle();
        Assert.True(action.Ready());
        action.Activate(Vector3.zero, Vector3.forward);
        // A parried action's cooldown is set to 2 s.
        action.Parry();
        Play.Near(2f, action.GetTime(ActionStage.Type.Cooldown), 0.0001f);
    }

    [Fact]
    public void TransferChargeCountsThePlayersDamageUpToTheTargetsHealthAndFillsAtFour()
    {
        Unit[] units = Play.Start("Apple:Player@0,0", "Apple:Dead@5,5", "Apple:Dead@-5,5", "Apple:Dead@-5,-5");
        Unit player = units[0];
        // Only damage dealt by the player counts. The hit by units[2] on units[3] below leaves the
        // charge at 2.
        units[1].Damage(2, units[1].PrimaryAction, player, null, Vector3.zero);
        Assert.Equal(2, Level.TransferCharge());
        units[3].Damage(1, units[2].PrimaryAction, units[2], null, Vector3.zero);
        Assert.Equal(2, Level.TransferCharge());
        // units[1] had one point left, so this two-point hit adds only 1: the charge goes from 2
        // to 3.
        units[1].Damage(2, player.PrimaryAction, player, null, Vector3.zero);
        Assert.Equal(3, Level.TransferCharge());
        Assert.False(player.CanTransfer());

        Level.PointAt(-5, 5);
        // With three points the player cannot transfer, so Space does nothing.
        Play.Frames(3, "Space");
        Assert.False(Main.transferMode);
        Play.Frames(1);
        // Three points on a full-health target would make 6, but the charge stops at four, and
        // four is enough to transfer.
        units[2].Damage(3, player.PrimaryAction, player, null, Vector3.zero);
        Assert.Equal(4, Level.TransferCharge());
        Assert.True(player.CanTransfer());

        Level.PointAt(0, -8);
        // With no unit at (0,-8), Space does not open transfer mode even with a full bar.
        Play.Frames(3, "Space");
        Assert.False(Main.transferMode);
    }

    [Fact]
    public void AParryTakesAHitFromTheFrontOnlyWhileTheWindowIsOpen()
    {
        Unit player = Play.Start("Apple:Player@0,0")[0];
        Level.PointAt(0, 5);
        Play.Frames(2, "Mouse0");
        Attacker attacker = new Attacker { direction = Vector3.forward };
        // The player faces +z. A hit travelling +z arrives from behind and lands. One travelling
        // -z comes at the front and is parried.
        player.Damage(1, null, null, attacker, Vector3.zero);
        Assert.Equal(2, Level.HealthOnBar(player));
        attacker.direction = Vector3.back;
        player.Damage(1, null, null, attacker, Vector3.zero);
        Assert.Equal(2, Level.HealthOnBar(player));
        Assert.Equal(1, attacker.parried);

        player = Play.Start("Apple:Player@0,0")[0];
        Level.PointAt(0, 5);
        Play.Frames(2, "Mouse0");
        // Twelve frames later the parry window has closed: the frontal hit lands and the parry
        // count stays at 1.
        Play.Frames(12);
        player.Damage(1, null, null, attacker, Vector3.zero);
        Assert.Equal(2, Level.HealthOnBar(player));
        Assert.Equal(1, attacker.parried);
    }

    [Fact]
    public void AStunIsFollowedByARecoveryThatTakesNoNewStun()
    {
        Unit enemy = Play.Start("Apple:Player@0,0", "Apple:Dead@5,0")[1];
        enemy.Damage(1, null, null, null, Vector3.zero);
        Assert.True(enemy.Stunned());
        Assert.True(enemy.Interrupted());
        Assert.True(Level.StunMarkerShown(enemy));

        // After 40 frames the stun is over, but the marker stays up through the recovery, and a
        // hit then does not stun.
        Play.Frames(40);
        Assert.False(enemy.Stunned());
        Assert.True(Level.StunMarkerShown(enemy));
        enemy.Damage(1, null, null, null, Vector3.zero);
        Assert.False(enemy.Stunned());

        Play.Frames(25);
        Assert.False(Level.StunMarkerShown(enemy));
        // Once the recovery ends, even a hit for zero damage stuns.
        enemy.Damage(0, null, null, null, Vector3.zero);
        Assert.True(enemy.Stunned());
    }

    [Fact]
    public void UnitsPushEachOtherApartAndKnockbackSlowsToAStop()
    {
        // Units spawned 0.4 apart are pushed to 1 apart. The player moves 0.3 to x = -0.3, so each
        // unit gives way equally.
        Unit[] units = Play.Start("Apple:Player@0,0", "Apple:Dead@0.4,0");
        Play.Frames(2);
        Play.Near(1f, Vector3.Distance(units[0].transform.position, units[1].transform.position), 0.02f);
        Play.Near(-0.3f, units[0].transform.position.x, 0.02f);

        float start = units[1].transform.position.x;
        units[1].GetCollisionAgent().AddVelocity(new Vector3(10, 0, 0));
        // Half a second of the 10-unit knockback is expected to cover 1.25 units.
        Play.Near(1.25f, units[1].GetCollisionAgent().ExpectedTravel(0.5f).x, 0.01f);
        Play.Frames(20);
        float stopped = units[1].transform.position.x;
        Play.Near(start + 1.35f, stopped, 0.15f);
        Play.Frames(5);
        // Knockback dies out: after the stop, five more frames leave x exactly unchanged.
        Assert.Equal(stopped, units[1].transform.position.x);
    }

    [Fact]
    public void TheMissileStopsAtAWall()
    {
        Play.Start("Pear:Player@0,0");
        Level.PointAt(5, 0);
        Play.Frames(2, "Mouse1");
        Assert.True(Play.Until(() => Object.FindObjectsOfType<AnimatedEffect>().Length == 1, 60));
        // Fired along +x from the origin, the missile bursts near x = 2.25 instead of flying on to
        // the aim point at 5.
        Play.Near(2.25f, Object.FindObjectsOfType<AnimatedEffect>()[0].transform.position.x, 0.05f);
    }

    [Fact]
    public void ThePlayerDiesWhenTheLevelTimeRunsOut()
    {
        Unit player = Play.Start("Apple:Player@0,0")[0];
        Main.instance.levelTime = 0.1f;
        // The 0.1 s left lasts through four frames, but not six. The clock is held at zero rather
        // than going negative.
        Play.Frames(4);
        Assert.False(player.dead);
        Play.Frames(2);
        Assert.True(player.dead);
        Assert.Equal(0, Main.instance.levelTime);
    }

    [Fact]
    public void AnUnloadedUnitLeavesPlayAndComesBackWhole()
    {
        Unit enemy = Play.Start("Apple:Player@0,0", "Pear:Training@8,8")[1];
        enemy.Damage(2, null, null, null, Vector3.zero);
        // Unloading deactivates the unit and takes it off the enemy list. Loading restores full
        // health and clears the stun from the earlier hit.
        enemy.UnloadForPlay();
        Assert.False(enemy.gameObject.activeSelf);
        Assert.DoesNotContain(enemy, Main.allEnemies);

        enemy.LoadForPlay();
        Assert.Contains(enemy, Main.allEnemies);
        Assert.Equal(3, Level.HealthOnBar(enemy));
        Assert.False(enemy.Stunned());
    }

    [Fact]
    public void ABehaviorActsOnScoresThatLagItsReactionTimeButInstantStrategiesDoNot()
    {
        float first = 1, second = 0, instant = -1;
        // The first argument is the reaction lag in thinks. The true flag on the third strategy
        // makes it instant.
        Behavior behavior = new Behavior(3,
            new Strategy(() => new Command(Command.Type.Primary, Vector3.zero), () => first),
            new Strategy(() => new Command(Command.Type.Secondary, Vector3.zero), () => second),
            new Strategy(() => new Command(Command.Type.Movement, Vector3.one), () => instant, true));
        for (int i = 0; i < 5; i++)
        {
            behavior.Think();
        }
        first = 0;
        second = 1;
        // For three thinks after the scores swap, the behaviour still acts on the old scores and
        // presses the primary. The fourth think switches to the secondary.
        for (int i = 0; i < 3; i++)
        {
            behavior.Think();
            Assert.True(behavior.GetPrimaryInput());
        }
        behavior.Think();
        Assert.True(behavior.GetSecondaryInput());

        // The instant strategy's score of 2 takes effect on the very next think, with no lag.
        instant = 2;
        behavior.Think();
        Assert.True(behavior.GetControlAxes() == Vector3.one);
    }

    [Fact]
    public void AIDifficultiesMapToTypesAndBack()
    {
        // Difficulties follow the enum's declared order. Several Apple types share difficulties 3
        // and 4, and the Pear has no difficulty 0.
        Assert.Equal(new[] { 0, 1, 2, 3, 3, 3, 4, 4, 4 }, System.Array.ConvertAll((AppleAI.Type[])System.Enum.GetValues(typeof(AppleAI.Type)), AppleAI.GetDifficulty));
        Assert.Equal(new[] { 1, 2, 3, 3, 4 }, System.Array.ConvertAll((PearAI.Type[])System.Enum.GetValues(typeof(PearAI.Type)), PearAI.GetDifficulty));
        Assert.Equal(AppleAI.Type.Dead, AppleAI.GetAIByDifficulty(0));
        // A difficulty no Apple type has gives the Training type.
        Assert.Equal(AppleAI.Type.Training, AppleAI.GetAIByDifficulty(7));
        Assert.Contains(AppleAI.GetAIByDifficulty(4), new[] { AppleAI.Type.Beast, AppleAI.Type.Followup, AppleAI.Type.Duelist });
        // Difficulty 0 gives the Pear's Training type, since no Pear type has difficulty 0.
        Assert.Equal(PearAI.Type.Training, PearAI.GetAIByDifficulty(0));
        Assert.Contains(PearAI.GetAIByDifficulty(3), new[] { PearAI.Type.Aggressive, PearAI.Type.Defensive });
    }
}
