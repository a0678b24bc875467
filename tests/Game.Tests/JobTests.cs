/*
 * Plays each of the game's jobs through as a player would. Play.Start builds a new level from
 * "Kind:Option@x,z" strings and returns the units in the order given, so units[0] is always the
 * first string. Level.PointAt aims the mouse, and Play.Frames or Play.Until run frames with keys
 * held. Results are read back through Main, Level and the units themselves. Positions are given as
 * ground x and z, and y is height. A test that calls Start again carries on in a fresh level,
 * which is how several tests try more than one setup.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// One test for each job of the game, played through the example's level.
/// </summary>
public class JobTests
{
    [Fact]
    public void J1_StartingALevelLoadsEveryUnitAndCountsTheLevelTimeDown()
    {
        // The Pear is set well away at (8,8), so nothing happens during these first frames beyond
        // loading and the clock running.
        Unit[] units = Play.Start("Apple:Player@0,0", "Pear:Training@8,8");
        // Start already ran one frame, so ten frames have passed when the level time is checked
        // against 119.8.
        Play.Frames(9);

        Assert.Same(units[0], Main.player);
        Assert.Equal(new Unit[] { units[1] }, Main.allEnemies);
        Assert.All(units, unit => Assert.True(unit.LoadedForPlay));
        // HealthOnBar reads what the HP bar shows. Every unit starts with three points.
        Assert.All(units, unit => Assert.Equal(3, Level.HealthOnBar(unit)));
        Assert.Equal(0, Level.TransferCharge());
        Assert.Equal(0, Level.IconFill(true));
        Assert.Equal(0, Level.IconFill(false));
        Assert.True(PlayerRing.instance.transform.position == units[0].transform.position);
        Play.Near(119.8f, Main.instance.levelTime, 0.001f);
    }

    [Fact]
    public void J2_WASDMovesThePlayerEasedAndTurnedForTheCameraUntilAWallStopsIt()
    {
        // With no other unit, nothing can interfere with the move, so only easing, turning and the
        // wall shape the path.
        Unit player = Play.Start("Apple:Player@0,0")[0];
        Level.PointAt(0, 5);
        Play.Frames(10);
        Play.Frames(2, "W", "D");
        // After two frames the player has moved, but less than 0.23. Movement eases in rather than
        // starting at full speed.
        Assert.InRange(player.transform.position.x, 0.001f, 0.23f);

        // W with D moves the player along +x only, turned for the camera. The expected stop near x
        // = 2.05 matches the pathing rule tested elsewhere: (2,0,0) is pathable for radius 0.5,
        // but (2.1,0,0) is not.
        Play.Frames(75, "W", "D");
        Play.Near(2.05f, player.transform.position.x, 0.1f);
        Play.Near(0, player.transform.position.z, 0.02f);
        Vector3 toMouse = (new Vector3(0, 0, 5) - player.GetPosition()).normalized;
        // The player faces the mouse point (0,0,5) to within two degrees, even while moving
        // sideways.
        Assert.True(Vector3.Angle(player.pivotManager.GetRotation() * Vector3.forward, toMouse) < 2f);
    }

    [Fact]
    public void J3_ApplePrimaryChannelsHoldsAndHitsTheSectorWithDamagePushAndStun()
    {
        // The Dead target at (0,-2) stands three units ahead of the player, straight toward the
        // mouse.
        Unit[] units = Play.Start("Apple:Player@0,-5", "Apple:Dead@0,-2");
        Level.PointAt(0, -2);
        Play.Frames(12, "Mouse0");
        Assert.Equal("Primary:Channel", Level.Stage(units[0]));
        Assert.True(Main.mouseTarget.gameObject.activeSelf);
        Assert.True(Main.mouseTarget.transform.localScale.x > 0);

        Play.Frames(8, "Mouse0");
        Assert.Equal("Primary:Hold", Level.Stage(units[0]));
        // Holding the channel carries the player forward from z = -5 to about -3.34.
        Play.Near(-3.34f, units[0].transform.position.z, 0.05f);

        // Play.Until returns false if the hit never lands within 30 frames, so the assertion fails
        // rather than hangs.
        Assert.True(Play.Until(() => Level.HealthOnBar(units[1]) < 3, 30));
        Assert.Equal(2, Level.HealthOnBar(units[1]));
        Assert.True(units[1].Stunned());
        Play.Frames(5);
        // The push is checked five frames later, when the target has moved from z = -2 to beyond
        // -1.5.
        Assert.True(units[1].transform.position.z > -1.5f);
        Assert.True(Play.Until(() => Level.IconFill(true) > 0, 10));
        Assert.InRange(Level.IconFill(true), 0.8f, 1f);
    }

    [Fact]
    public void J4_AppleSecondaryRollsFourUnitsInvulnerableWithASevenSecondCooldown()
    {
        Unit player = Play.Start("Apple:Player@0,-5")[0];
        // The player rolls toward (-5,-5), which is straight along -x from the start at (0,-5).
        Level.PointAt(-5, -5);
        Play.Frames(3, "Mouse1");
        Assert.Equal("Secondary:Execute", Level.Stage(player));
        // The first hit comes during the roll and leaves health at three. The second hit, after
        // the roll, takes a point.
        player.Damage(1, null, null, null, Vector3.zero);
        Assert.Equal(3, Level.HealthOnBar(player));

        Play.Frames(15);
        // The roll covers four units, ending near x = -4.
        Play.Near(-4f, player.transform.position.x, 0.05f);
        // The expected fill is the seven-second cooldown less 0.16 s already passed, divided by
        // seven.
        Play.Near((7f - 0.16f) / 7f, Level.IconFill(false), 0.02f);
        player.Damage(1, null, null, null, Vector3.zero);
        Assert.Equal(2, Level.HealthOnBar(player));
    }

    [Fact]
    public void J5_AppleCombosStabAfterThePrimaryAndQuickAttackAfterTheRoll()
    {
        Unit[] units = Play.Start("Apple:Player@0,-5", "Apple:Dead@0,-2");
        Level.PointAt(0, -2);
        Play.Frames(15, "Mouse0");
        // Pressing the secondary while the primary is still held is what starts the combo.
        Play.Frames(10, "Mouse0", "Mouse1");
        Assert.True(Play.Until(() => Level.Stage(units[0]).StartsWith("SecondaryCombo"), 40));
        Assert.True(Play.Until(() => Level.Stage(units[0]) == "idle", 60));
        // The combo takes all three points of health and kills the unit.
        Assert.Equal(0, Level.HealthOnBar(units[1]));
        Assert.True(units[1].dead);

        units = Play.Start("Apple:Player@0,-5", "Apple:Dead@0,1.5");
        Level.PointAt(0, 1.5f);
        // The order is reversed here: roll first, then the primary during the roll, giving the
        // primary combo.
        Play.Frames(3, "Mouse1");
        Play.Frames(5, "Mouse1", "Mouse0");
        Assert.True(Play.Until(() => Level.Stage(units[0]).StartsWith("PrimaryCombo"), 20));
        Assert.True(Play.Until(() => Level.HealthOnBar(units[1]) == 2, 30));
    }

    [Fact]
    public void J6_AParryableHitFromTheFrontIsParriedAndTheAttackersCooldownGrows()
    {
        Unit[] units = Play.Start("Apple:Player@0,-5", "Apple:Training@0,-1");
        Unit enemy = units[1];
        Level.PointAt(0, -1);
        // This waits up to 250 frames for the Training Apple's own primary to reach its first
        // execute stage. Only then does the player attack, so the parry window meets the incoming
        // hit.
        Assert.True(Play.Until(() => enemy.PrimaryAction.CheckStage(ActionStage.Type.Execute, 1), 250));
        Play.Frames(3, "Mouse0");
        Assert.True(Play.Until(() => enemy.Interrupted(), 10));

        Assert.Equal(3, Level.HealthOnBar(units[0]));
        // A parried attacker is left with more than 1.5 s of cooldown.
        Assert.True(enemy.PrimaryAction.GetTime(ActionStage.Type.Cooldown) > 1.5f);
        Assert.Equal("idle", Level.Stage(enemy));
    }

    [Fact]
    public void J7_PearPrimarySpikesOneDamageNearAndTwoFar()
    {
        // The targets stand 2.4 and 4.4 units ahead of the Pear. The nearer one loses one point
        // and the farther one two.
        Unit[] units = Play.Start("Pear:Player@0,-6", "Apple:Dead@0,-3.6", "Apple:Dead@0,-1.6");
        Level.PointAt(0, 0);
        Play.Frames(28, "Mouse0");
        Play.Frames(40);

        Assert.Equal(2, Level.HealthOnBar(units[1]));
        Assert.Equal(1, Level.HealthOnBar(units[2]));
    }

    [Fact]
    public void J8_PearSecondaryStepsBackAndItsMissileExplodesPushingUnitsAway()
    {
        Unit[] units = Play.Start("Pear:Player@0,-5", "Apple:Dead@1,3.9");
        Level.PointAt(0, 5);
        Play.Frames(2, "Mouse1");
        Play.Frames(30);
        // The Pear steps back 2.5 units, from z = -5 to -7.5, away from the mouse at (0,0,5).
        Play.Near(-7.5f, units[0].transform.position.z, 0.05f);
        // The target's x stays exactly 1 until the missile lands, so the step itself pushes
        // nothing.
        Assert.Equal(1f, units[1].transform.position.x);

        // The explosion's AnimatedEffect is the only one in the scene, so its position shows where
        // the missile hit.
        Assert.True(Play.Until(() => Object.FindObjectsOfType<AnimatedEffect>().Length == 1, 40));
        Vector3 impact = Object.FindObjectsOfType<AnimatedEffect>()[0].transform.position;
        Play.Near(3.9f, impact.z, 0.25f);
        Play.Frames(25);
        Assert.True(units[1].transform.position.x > 3f);
        // The explosion pushes the target past x = 3 but does no damage.
        Assert.Equal(3, Level.HealthOnBar(units[1]));
        Assert.InRange(Level.IconFill(false), 0.5f, 1f);
    }

    [Fact]
    public void J9_PearCombosLeapAndStompAfterThePrimaryAndRollBehindAndSweepAfterTheMissile()
    {
        Unit[] units = Play.Start("Pear:Player@0,-6", "Apple:Dead@0,2.4");
        Level.PointAt(0, 5);
        Play.Frames(10, "Mouse0");
        Play.Frames(20, "Mouse0", "Mouse1");
        // Level.Hold() with no keys releases every key, so the leap plays out untouched while the
        // highest point is tracked.
        float highest = 0;
        Level.Hold();
        Assert.True(Play.Until(() =>
        {
            highest = Mathf.Max(highest, units[0].transform.position.y);
            return Level.HealthOnBar(units[1]) < 3;
        }, 80));
        Assert.True(highest > 2f);
        Assert.Equal(1, Level.HealthOnBar(units[1]));
        // The stomp lands the Pear near z = -1.07, short of the target at 2.4.
        Play.Near(-1.07f, units[0].transform.position.z, 0.1f);

        units = Play.Start("Pear:Player@0,0", "Apple:Dead@1.5,-7");
        Level.PointAt(0, 5);
        // The missile is fired first, then the primary is pressed while the secondary is held,
        // giving the roll-behind combo.
        Play.Frames(5, "Mouse1");
        Play.Frames(10, "Mouse1", "Mouse0");
        Assert.True(Play.Until(() => Level.Stage(units[0]).StartsWith("PrimaryCombo"), 20));
        Assert.True(Play.Until(() => Level.HealthOnBar(units[1]) < 3, 40));
        // The Pear ends near z = -5.6, between its start at 0 and the target at z = -7, so the
        // sweep hits from behind.
        Play.Near(-5.6f, units[0].transform.position.z, 0.1f);
        Assert.Equal(2, Level.HealthOnBar(units[1]));

        // A leap cancelled in midair, as a transfer into the leaping body does, lands the unit.
        units = Play.Start("Pear:Player@0,-6");
        Level.PointAt(0, 5);
        Play.Frames(10, "Mouse0");
        Play.Frames(20, "Mouse0", "Mouse1");
        Assert.True(Play.Until(() => units[0].transform.position.y > 1f, 40));
        // Resetting mid-leap must put the unit back on the ground, re-enable its collision agent
        // and let it fall again.
        units[0].ResetAllAbilities();
        Assert.Equal(0, units[0].transform.position.y);
        Assert.False(units[0].GetCollisionAgent().disabled);
        Assert.True(units[0].canFall);
    }

    [Fact]
    public void J10_HitsShowOnTheHPBarStunAndKillAndThePlayersDamageShortensTheLevelTime()
    {
        Unit[] units = Play.Start("Apple:Player@0,-3", "Pear:Training@0,1");
        Unit player = units[0];
        // The first hit that lands takes two points at once, since health goes from three straight
        // to one.
        Assert.True(Play.Until(() => Level.HealthOnBar(player) < 3, 200));
        Assert.Equal(1, Level.HealthOnBar(player));
        Assert.True(player.Stunned());
        Assert.True(Level.StunMarkerShown(player));

        Assert.True(Play.Until(() => player.dead, 200));
        Assert.Equal(0, Level.HealthOnBar(player));
        Play.Frames(1);
        Assert.Contains("The Pear speared you.", Play.Log.ToString());
        // The level time equals 120 less the time played, less a further six seconds for the
        // damage the player took.
        Play.Near(120f - Time.time - 6f, Main.instance.levelTime, 0.05f);

        // After death the player stays loaded for 140 frames and is unloaded within the next 15.
        Play.Frames(140);
        Assert.True(player.LoadedForPlay);
        Play.Frames(15);
        Assert.False(player.LoadedForPlay);
    }

    [Fact]
    public void J11_AFullTransferBarLetsThePlayerJumpIntoAnEnemyAndBlastsTheUnitsNearby()
    {
        Unit[] units = Play.Start("Pear:Player@0,-6", "Apple:Dead@-0.6,-2", "Apple:Dead@0.6,-2");
        Unit pear = units[0], other = units[1], target = units[2];
        Level.PointAt(0, 0);
        Play.Frames(28, "Mouse0");
        // Both spiked Apples feed the transfer bar, and the wait ends once the bar reaches its
        // full four.
        Assert.True(Play.Until(() => Level.TransferCharge() == 4, 40));

        // Aiming at the target's exact position (0.6,-2) picks it over the other Apple at
        // (-0.6,-2).
        Level.PointAt(0.6f, -2);
        Play.Frames(2);
        Play.Frames(5, "Space");
        Assert.True(Main.transferMode);
        // Time is slowed while transfer mode is active, and is back to 1 once the player has moved
        // into the target.
        Assert.True(Time.timeScale < 1);
        Vector3 otherBefore = other.transform.position;

        Assert.True(Play.Until(() => Main.player == target, 30));
        Assert.Equal(1, Time.timeScale);
        Assert.True(target.isPlayer);
        Assert.False(pear.isPlayer);
        // The old body turns into an enemy, and the new one leaves the enemy list.
        Assert.Contains(pear, Main.allEnemies);
        Assert.DoesNotContain(target, Main.allEnemies);
        Assert.Equal(0, Level.TransferCharge());
        Assert.Equal(2, Level.HealthOnBar(target));
        Play.Frames(10);
        // The blast must carry the other Apple more than one unit farther away from the new body
        // than it stood before.
        Assert.True(Vector3.Distance(other.transform.position, target.transform.position) > Vector3.Distance(otherBefore, target.transform.position) + 1f);
    }

    [Fact]
    public void J12_FallingOffTheEdgeUnloadsThePlayerAndDisablesTheEnemies()
    {
        // Starting at (0,9), holding W with A carries the player off the edge within twenty
        // frames.
        Unit[] units = Play.Start("Apple:Player@0,9", "Apple:Training@0,-9");
        Play.Frames(20, "W", "A");
        Assert.True(units[0].transform.position.y < 0);
        // While the player falls, the enemy is disabled rather than left to act.
        Assert.True(units[1].disabled);

        Assert.True(Play.Until(() => !units[0].LoadedForPlay, 60));
        Play.Frames(1);
        Assert.Contains("You didn't fall far from the tree.", Play.Log.ToString());
    }

    [Fact]
    public void J13_AnEnemyWaitsForThePlayerThenComesAroundTheWall()
    {
        Unit[] units = Play.Start("Apple:Player@-6,0", "Apple:Training@6,0");
        Unit enemy = units[1];
        Play.Frames(25);
        // The enemy stays exactly at its start for 25 frames while the player stands still.
        Assert.True(enemy.transform.position == new Vector3(6, 0, 0));

        Play.Frames(25, "W", "D");
        float widest = 0;
        // The widest |z| seen before the enemy gets within x < 2.5 shows that it went around the
        // wall rather than straight through.
        Assert.True(Play.Until(() =>
        {
            widest = Mathf.Max(widest, Mathf.Abs(enemy.transform.position.z));
            return enemy.transform.position.x < 2.5f;
        }, 300));
        Assert.True(widest > 1.5f);
    }

    [Fact]
    public void J14_LevelOptionsLoadTheUnitAsPlayerOrAsThatAIWithItsDifficultysColours()
    {
        Unit[] units = Play.Start("Apple:Player@0,0", "Apple:Holder@5,5", "Apple:Beast@-5,5", "Pear:Basic@-5,-5");
        // An Apple's option list is shared by every Apple, whatever AI the unit was given.
        Assert.Equal(new[] { "Player", "Dead", "Training", "Basic", "Holder", "Aggressive", "Parry", "Beast", "Followup", "Duelist" },
            ((ILevelLayerOptions)units[0]).GetOptions());
        Assert.Equal(new[] { "Player", "Training", "Basic", "Aggressive", "Defensive", "Followup" },
            ((ILevelLayerOptions)units[3]).GetOptions());
        // Each unit's current option is its index in its own list: Player 0, Holder 4 and Beast 7
        // among the Apple options, and Basic 2 among the Pear options.
        Assert.Equal(new[] { 0, 4, 7, 2 }, units.Select(unit => ((ILevelLayerOptions)unit).GetCurrentOption()));

        Assert.True(units[0].isPlayer);
        Assert.Equal(new Color(0.2f, 0.5f, 1f), Level.BodyColor(units[0]));
        Assert.Equal(new Color(0.9f, 0.5f, 0.1f), Level.BodyColor(units[1]));
        Assert.Equal(new Color(0.4f, 0.1f, 0.5f), Level.BodyColor(units[2]));
        Assert.Equal(new Color(0.6f, 0.8f, 0.2f), Level.BodyColor(units[3]));
        // The player is skipped, and only the three AI units report a difficulty.
        Assert.Equal(new[] { 3, 4, 2 }, units.Skip(1).Select(unit => unit.GetAIDifficulty()));
    }
}
