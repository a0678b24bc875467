using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's state is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts a level with the example's level code and plays it as a player would.
/// </summary>
public static class Play
{
    public static StringWriter Log { get; private set; }

    /// <summary>
    /// A new level with units given as "Kind:Option@x,z", loaded and with its first frame run; the
    /// game's log lines are kept in Log.
    /// </summary>
    public static Unit[] Start(params string[] units)
    {
        Log = new StringWriter();
        Console.SetOut(Log);
        Level.Build();
        Unit[] loaded = new Unit[units.Length];
        for (int i = 0; i < units.Length; i++)
        {
            string[] parts = units[i].Split(':', '@', ',');
            loaded[i] = Level.AddUnit(parts[0], parts[1], float.Parse(parts[2]), float.Parse(parts[3]));
        }
        Level.Load();
        Level.Hold();
        Level.RunFrames(1);
        return loaded;
    }

    public static void Frames(int count, params string[] keys)
    {
        Level.Hold(keys);
        Level.RunFrames(count);
    }

    /// <summary>
    /// Runs frames with the keys held until the condition holds; false when it never did.
    /// </summary>
    public static bool Until(Func<bool> condition, int maxFrames, params string[] keys)
    {
        Level.Hold(keys);
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition())
            {
                return true;
            }
            Level.RunFrames(1);
        }
        return condition();
    }

    public static void Near(float expected, float actual, float tolerance)
    {
        Assert.InRange(actual, expected - tolerance, expected + tolerance);
    }
}
