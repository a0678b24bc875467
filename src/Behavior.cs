using System;
using System.Collections.Generic;
using UnityEngine;

// This class contains a behavior of a unit, which is a deterministic, consistent set of actions the unit performs

public class Behavior : InputSource
{
    /// <summary>
    /// Order matters: on equal scores the earlier strategy wins, because the comparison is strict.
    /// </summary>
    Strategy[] strategies;
    Queue<float[]> cachedScores = new Queue<float[]>();
    public int reactionTimeInFrames;

    // Until the first think the unit stands still; a default Command would be a primary attack at the origin.
    Command plannedInput = new Command(Command.Type.Movement, Vector3.zero);
    
    public Behavior(int reactionTimeInFrames, params Strategy[] strategies)
    {
        this.strategies = strategies;
        this.reactionTimeInFrames = reactionTimeInFrames;
        lastTryThinkTime = DateTime.UtcNow;
    }

    public void Think()
    {
        // We go through every strategy and score them, putting everything in a queue that we'll dequeue later
        float[] scores = new float[strategies.Length];
        for(int ii = 0; ii < strategies.Length; ii++)
        {
            scores[ii] = strategies[ii].GetScore();
        }
        cachedScores.Enqueue(scores);

        // We're gonna want to decide the output from whatever we dequeued 
        
        // {First frame:} We enqueue frame 1, but don't dequeue anything (AKA: we use data from the current frame)
        // {Second frame:} We enqueue frame 2, and dequeue frame 1, using it instead of the current frame
        // {Third frame:} We enqueue frame 3, and dequeue frame 2, using it instead of the current frame
        float[] finalScores = new float[strategies.Length];
        // Scores lag reactionTimeInFrames thinks behind. Until the queue fills, current scores are
        // used.
        if (cachedScores.Count > reactionTimeInFrames)
        {
            finalScores = cachedScores.Dequeue();
        }
        else
        {
            finalScores = scores;
        }

        Strategy bestStrategy = null;
        // Starting at -1 with a strict comparison means that if every score is -1, bestStrategy
        // stays null and GetOutput throws.
        float bestScore = -1;
        string scoreDebugText = "";
        for (int ii = 0; ii < strategies.Length; ii++)
        {
            // Instant strategies read this think's scores, bypassing the reaction delay.
            float score = strategies[ii].scoredInstantly ? scores[ii] : finalScores[ii];

            scoreDebugText += $"{score.ToString("F2")} ";
            if (score > bestScore) 
            {
                bestScore = score;
                bestStrategy = strategies[ii];
            }
        }

        // We produce our answer by asking the highest scoring strategy what we should do!
        plannedInput = bestStrategy.GetOutput();
    }

    float elapsedTime = 0f;
    DateTime lastTryThinkTime;
    /// <summary>
    /// Thinks run at a fixed 50 per second, so one frame of reaction is 20ms; 10 frames is about
    /// 0.2s.
    /// </summary>
    float thinkDelay = 1f / 50;

    private void TryThink()
    {
        DateTime now = DateTime.UtcNow;
        elapsedTime += (float)(now - lastTryThinkTime).TotalSeconds;
        lastTryThinkTime = now;
        // Catches up with several thinks after a long gap, so the delay queue advances in real
        // time.
        while(elapsedTime > thinkDelay)
        {
            elapsedTime -= thinkDelay;
            Think();
        }   
    }

    public bool GetPrimaryInput()
    {
        TryThink();
        // Every getter calls TryThink, so the plan can change between calls within one game frame.
        return plannedInput.type == Command.Type.Primary;
    }

    public bool GetSecondaryInput()
    {
        TryThink();
        return plannedInput.type == Command.Type.Secondary;
    }

    public Vector3 GetControlAxes()
    {
        TryThink();
        if(plannedInput.type != Command.Type.Movement) return Vector3.zero;
        return plannedInput.target;
    }

    public Vector3 GetActionTarget()
    {
        TryThink();
        return plannedInput.target;
    }
}
