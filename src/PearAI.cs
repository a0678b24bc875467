/*
 * Builds the enemy AI for each difficulty type. It maps types to difficulty numbers and back, and
 * assembles a Behavior from scored Strategy objects. Each Strategy pairs a command with a score
 * function. The score functions return their weight when their conditions hold and -1 otherwise.
 * CreateAI wraps the assembled Behavior in an EasedInputSource.
 */
using UnityEngine;

public class PearAI{
    public enum Type { Training, Basic, Aggressive, Defensive, Followup}

    public static int GetDifficulty(Type AIType){
        switch(AIType){
            // Aggressive and Defensive share difficulty 3. Unlisted values fall back to 1, the
            // same as Training.
            case Type.Training:{return 1;}
            case Type.Basic:{return 2;}
            case Type.Aggressive:
            case Type.Defensive:{return 3;}
            case Type.Followup:{return 4;}
            default:{return 1;}
        }
    }

    public static Type GetAIByDifficulty(int difficulty){
        switch(difficulty){
            case 0:
            case 1:{return Type.Training;}
            case 2:{return Type.Basic;}
            // Difficulty 3 picks Aggressive or Defensive with equal chance. Difficulty 0 and any
            // unlisted value give Training, and 4 gives Followup.
            case 3:{if (Random.value < 0.5f){ return Type.Aggressive;} else { return Type.Defensive;}}
            case 4:{return Type.Followup;}
            default:{return Type.Training;}
        }
    }

    private static Command AggressiveSecondaryCombo(Unit caster){
        // The combo presses the primary while it is Ready or Channel. Once the primary has moved
        // past those stages, the combo switches to the secondary, both aimed at the player.
        if (caster.PrimaryAction.ReadyOrChannel()){
            return new Command(Command.Type.Primary, Main.player.GetPosition());
        } else {
            return new Command(Command.Type.Secondary, Main.player.GetPosition());
        }
        
    }

    private static float AggressiveSecondaryComboScore(Unit caster, float weight){
        // The primary must be Ready, Channel or Execute. The player must be more than 2.5 away but
        // no farther than the jump distance plus 4. The point one jump distance toward the player
        // must be pathable for the caster's collider radius.
        if ((caster.PrimaryAction.ReadyOrChannel() || caster.PrimaryAction.CheckStageType(ActionStage.Type.Execute)) 
        && Vector3.Distance(caster.transform.position, Main.player.GetPosition()) <= Pear.secondaryComboJumpDistance + 4f 
        && Vector3.Distance(caster.transform.position, Main.player.GetPosition()) > 2.5f
        && Pathing.IsPathable(caster.transform.position + (Main.player.GetPosition() - caster.GetPosition()).normalized * Pear.secondaryComboJumpDistance, caster.GetCollisionAgent().GetColliderRadius()) ){
            return weight;
        } else {
            return -1;
        }
    }

    private static float FollowupSecondaryComboScore(Unit caster, float weight){
        // The followup score has no distance window, but it needs the player stunned and the same
        // pathable landing point toward the player.
        if ((caster.PrimaryAction.ReadyOrChannel() || caster.PrimaryAction.CheckStageType(ActionStage.Type.Execute))
        && Pathing.IsPathable(caster.transform.position + (Main.player.GetPosition() - caster.GetPosition()).normalized * Pear.secondaryComboJumpDistance, caster.GetCollisionAgent().GetColliderRadius())
        && Main.player.Stunned()){
            return weight;
        } else {
            return -1;
        }
        
    }

    private static Command DefensiveSecondary(){
        return new Command(Command.Type.Secondary, TargetLibrary.TargetPlayer(0.25f));
    }

    private static bool SecondaryIsAvailableAndSafe(Unit caster, Vector3 forwardTarget){
        // The checked path runs from the caster to a point secondaryMoveDistance away from
        // forwardTarget, on the side opposite it. It must have no holes.
        return caster.SecondaryAction.ReadyOrChannel() && Pathing.DirectPathHasNoHoles(caster.GetPosition(),
         caster.GetPosition() + (caster.GetPosition() - forwardTarget).normalized * Pear.secondaryMoveDistance,
        caster.GetCollisionAgent().GetColliderRadius() );
    }

    private static float DefensiveSecondaryScore(Unit caster, float weight){
        // The defensive secondary is not scored while the primary is the current action. The
        // weight is scaled by a CurveLibrary.Linear curve of the distance to the player.
        if (SecondaryIsAvailableAndSafe(caster, Main.player.GetPosition())
        && caster.CurrentAction != caster.PrimaryAction ) {
            return weight * CurveLibrary.Linear(Vector3.Distance(Main.player.GetPosition(), caster.GetPosition()), -0.5f, 1f);
        } else {
            return -1f;
        }
    }


    public static InputSource CreateAI(Unit caster, Type type){
        return new EasedInputSource(CreateAIHelper(caster, type), 10);
    }


    public static InputSource CreateAIHelper(Unit caster, Type type){
        Strategy attackStrategy = new Strategy(
            new Strategy.NoStatusOutput(() => {
                return CommandLibrary.Attack(caster);
            }),
            new Strategy.NoStatusScore(() => {
            return ScoreLibrary.AttackScore(caster, 0.5f, Pear.primaryTravelDistance);
            }),
            false
        );

        //Tap
        Strategy holdAttackStrategy = new Strategy(
            new Strategy.NoStatusOutput(() => {
                return CommandLibrary.HoldAttack(caster);
            }),
            new Strategy.NoStatusScore(() => {
            return ScoreLibrary.HoldAttackScore(caster, 0.5f);
            }),
            true
        );

        //Charge
        Strategy holdAttackShorterStrategy = new Strategy(
            new Strategy.NoStatusOutput(() => {
                return CommandLibrary.HoldAttack(caster);
            }),
            new Strategy.NoStatusScore(() => {
            return ScoreLibrary.HoldAttackScoreShorter(caster, 0.5f);
            }),
            true
        );

        Strategy alwaysHoldAttackStrategy = new Strategy(
            new Strategy.NoStatusOutput(() => {
                return CommandLibrary.HoldAttack(caster);
            }),
            new Strategy.NoStatusScore(() => {
                return ScoreLibrary.AlwaysHoldAttackScore(caster, 0.5f);
            }),
            true
        );

        Strategy defensiveSecondaryStrategy = new Strategy(
            new Strategy.NoStatusOutput(() => {
                return DefensiveSecondary();
            }),
            new Strategy.NoStatusScore(() => {
                return DefensiveSecondaryScore(caster, 0.4f);
            }),
            false
        );

        Strategy aggressiveSecondaryStrategy = new Strategy(
            new Strategy.NoStatusOutput(() => {
                return AggressiveSecondaryCombo(caster);
            }),
            new Strategy.NoStatusScore(() => {
                return AggressiveSecondaryComboScore(caster, 0.7f);
            }),
            false
        );

        Strategy followupSecondaryStrategy = new Strategy(
            new Strategy.NoStatusOutput(() => {
                return AggressiveSecondaryCombo(caster);
            }),
            new Strategy.NoStatusScore(() => {
                return FollowupSecondaryComboScore(caster, 0.7f);
            }),
            false
        );


        Strategy moveToPlayerStrategy = new Strategy(
            caster, 
            status => CommandLibrary.MoveToPlayer(status), 
            status => ScoreLibrary.MoveToPlayerScore(status, 0.66f),
            false
        );

        Strategy stayAtRangeStrategy = new Strategy(
            caster,
            status => CommandLibrary.StayAtRange(status),
            status => ScoreLibrary.StayAtRangeScore(status, 0.2f),
            false
        );

        // The followup advance scores like moving to the player but issues the stay-at-range
        // command.
        Strategy followupAdvanceStrategy = new Strategy(
            caster,
            status => CommandLibrary.StayAtRange(status),
            status => ScoreLibrary.MoveToPlayerScore(status, 0.66f),
            false
        );


        // Every type shares the attack strategy. Followup is the only one that adds two secondary
        // strategies, the followup combo and the defensive secondary.
        switch(type){
            case Type.Training: {
                return new Behavior(15, attackStrategy, moveToPlayerStrategy, alwaysHoldAttackStrategy); 
            }
            case Type.Basic: {
                return new Behavior(13, attackStrategy, moveToPlayerStrategy, stayAtRangeStrategy); 
            }
            case Type.Aggressive: {
                return new Behavior(10, attackStrategy, moveToPlayerStrategy, aggressiveSecondaryStrategy);
            }
            case Type.Defensive: {
                return new Behavior(10, attackStrategy, followupAdvanceStrategy, defensiveSecondaryStrategy);
            }
            case Type.Followup: {
                return new Behavior(5, attackStrategy, followupAdvanceStrategy, followupSecondaryStrategy, defensiveSecondaryStrategy);
            }
            default: {
                // Unlisted types get the same Behavior as Training.
                return new Behavior(15, attackStrategy, moveToPlayerStrategy, alwaysHoldAttackStrategy);
            }

        }

    }
}
