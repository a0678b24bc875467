using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Starts the game as the engine would: builds the level with the units named by the arguments
/// (Kind:Option@x,z), then runs the input lines (FRAMES [W] [A] [S] [D] [Space] [Mouse0] [Mouse1]
/// [@x,z]) at 50 frames a second, printing the game's log lines and every 25 frames what the screen
/// shows.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Level.Build();
        List<Unit> units = new List<Unit>();
        foreach (string arg in args)
        {
            string[] kindAndRest = arg.Split(':');
            string[] optionAndPlace = kindAndRest.Length == 2 ? kindAndRest[1].Split('@') : new string[0];
            float[] place = optionAndPlace.Length == 2 ? ParsePoint(optionAndPlace[1]) : null;
            if (place == null)
            {
                Console.Error.WriteLine("bad unit '" + arg + "': expected Kind:Option@x,z");
                return 2;
            }
            try
            {
                units.Add(Level.AddUnit(kindAndRest[0], optionAndPlace[0], place[0], place[1]));
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine("bad unit '" + arg + "': " + e.Message);
                return 2;
            }
        }
        Level.Load();

        string line;
        int lineNumber = 0;
        while ((line = Console.In.ReadLine()) != null)
        {
            lineNumber++;
            string[] tokens = line.Split('#')[0].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0)
            {
                continue;
            }
            string error = Apply(tokens, out int frames);
            if (error != null)
            {
                Console.Error.WriteLine("line " + lineNumber + ": " + error + ", skipped");
                continue;
            }
            Level.RunFrames(frames, framesRun =>
            {
                if (framesRun % 25 == 0)
                {
                    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "frame {0} ({1:F2} s)", framesRun, framesRun * Level.FrameTime));
                    foreach (Unit unit in units)
                    {
                        Console.WriteLine(Level.Describe(unit));
                    }
                    Console.WriteLine(Level.Status());
                }
            });
        }
        return 0;
    }

    /// <summary>
    /// Reads one input line and sets its keys and mouse; the error, or null when the line is good.
    /// </summary>
    private static string Apply(string[] tokens, out int frames)
    {
        if (!int.TryParse(tokens[0], NumberStyles.None, CultureInfo.InvariantCulture, out frames) || frames <= 0)
        {
            return "expected a frame count first, not '" + tokens[0] + "'";
        }
        List<string> keys = new List<string>();
        float[] mouse = null;
        for (int i = 1; i < tokens.Length; i++)
        {
            if (tokens[i].StartsWith("@"))
            {
                mouse = ParsePoint(tokens[i].Substring(1));
                if (mouse == null)
                {
                    return "bad mouse point '" + tokens[i] + "'";
                }
            }
            else if (Level.IsKey(tokens[i]))
            {
                keys.Add(tokens[i]);
            }
            else
            {
                return "unknown key '" + tokens[i] + "'";
            }
        }
        Level.Hold(keys.ToArray());
        if (mouse != null)
        {
            Level.PointAt(mouse[0], mouse[1]);
        }
        return null;
    }

    private static float[] ParsePoint(string text)
    {
        string[] parts = text.Split(',');
        if (parts.Length == 2 && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float z))
        {
            return new float[] { x, z };
        }
        return null;
    }
}
