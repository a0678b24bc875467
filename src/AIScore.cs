using UnityEngine;

// This class calculates the appropriateness of an action with a given dampening value and a jagged list of similatiry metrics
public class AIScore
{
    /// <summary>
    /// Weights are normalised to sum to 1 and values are clamped to [0,1], so the result lies in
    /// [0, dampening]. For example, entries (1, 0) and (1, 1) at 0.5 give 0.25. An empty list or
    /// all-zero weights divide by zero.
    /// </summary>
    public static float Score(float dampening, params AIScoreEntry[] entries)
    {
        // Each metric is given a weighting (An extra multiplicative factor on that metric) and a linear range curve,
        // which is calculated independant of this function (For efficiency, and so new curves don't need to be made for each score function)
        float sum = 0f;
        dampening = Mathf.Clamp(dampening, 0f, 1f);
        for(int ii = 0; ii < entries.Length; ii++)
        {
            sum += entries[ii].weight;
        }
        for(int ii = 0; ii < entries.Length; ii++)
        {
            entries[ii].weight /= sum;
        }
        float dp = 0f;
        for(int ii = 0; ii < entries.Length; ii++)
        {
            dp += entries[ii].weight * Mathf.Clamp(entries[ii].value, 0f, 1f);
        }
        return dampening * dp;
    }
}

public struct AIScoreEntry
{
    public float weight;
    public float value;

    public AIScoreEntry(float weight, float value)
    {
        this.weight = weight;
        this.value = value;
    }
}
