/*
 * Returns intercept plus input times slope; 8, 0.25, -1 gives 1.
 */
using UnityEngine;

public class CurveLibrary
{
    public static float Linear(float input, float slope, float intercept = 0f)
    {
        return intercept + input * slope;
    }
}
