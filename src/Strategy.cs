using UnityEngine;

// This class governs reaction to a turn in an Objective system
public class Strategy
{
    private AIStatus status;
    /// <summary>
    /// A strategy uses either the status delegates or the no-status ones. GetOutput and GetScore
    /// pick by whether the no-status member is null.
    /// </summary>
    public delegate Command Output(AIStatus status);
    private Output function;
    public delegate Command NoStatusOutput();
    private NoStatusOutput otherFunction;
    public delegate float Score(AIStatus status);
    private Score score;
    public delegate float NoStatusScore();
    private NoStatusScore otherScore;

    public bool scoredInstantly;

    // We just set up all of the variables we need
    public Strategy(AIStatus status, Output function, Score score, bool scoredInstantly = false)
    {
        this.status = status;
        this.function = function;
        this.score = score;
        this.scoredInstantly = scoredInstantly;
    }
    public Strategy(Unit caster, Output function, Score score, bool scoredInstantly = false)
    {
        status = new AIStatus(caster);
        this.function = function;
        this.score = score;
        this.scoredInstantly = scoredInstantly;
    }
    public Strategy(NoStatusOutput function, NoStatusScore score, bool scoredInstantly = false)
    {
        otherFunction = function;
        status = null;
        otherScore = score;
        this.scoredInstantly = scoredInstantly;
    }
    // Passing both of these down the line to the other strategy functions

    public Command GetOutput()
    {
        // Under the status constructor, otherFunction is null, so the status-taking delegate runs.
        return otherFunction == null ? function(status) : otherFunction();
    }

    public float GetScore()
    {
        return otherScore == null ? score(status) : otherScore();
    }
}
