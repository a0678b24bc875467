using UnityEngine;

/// <summary>
/// Counts the remaining time down from its max to 0, where it is done. Time counted past 0 is kept
/// as the remainder, so a caller can hand it on (Action.Update gives it to the next stage).
/// </summary>
public class Timer
{
    private float maxTime;
    private float time;
    private float remainder;

    public bool done { get { return time <= 0; } }

    public Timer(float maxTime) : this(maxTime, maxTime)
    {
    }

    /// <summary>
    /// A timer made with a time of 0 starts done.
    /// </summary>
    public Timer(float maxTime, float time)
    {
        this.maxTime = maxTime;
        this.time = time;
    }

    /// <summary>
    /// Starts the timer again at its max, or done when done is true.
    /// </summary>
    public void Activate(bool done)
    {
        time = done ? 0 : maxTime;
        remainder = 0;
    }

    public void Complete()
    {
        time = 0;
        remainder = 0;
    }

    /// <summary>
    /// Adds time; a negative amount counts down. The time stops at 0 and what went past it is the
    /// remainder. A positive amount may take the time past its max.
    /// </summary>
    public void AddTime(float amount)
    {
        time += amount;
        remainder = 0;
        if (time < 0)
        {
            remainder = -time;
            time = 0;
        }
    }

    public void TimerUpdate(float scale = 1)
    {
        AddTime(-Time.deltaTime * scale);
    }

    public float GetTime()
    {
        return time;
    }

    public float GetMaxTime()
    {
        return maxTime;
    }

    public float GetTimeRatio()
    {
        return time / maxTime;
    }

    public float GetRemainder()
    {
        return remainder;
    }
}
