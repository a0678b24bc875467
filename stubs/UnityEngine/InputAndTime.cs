// Stand-in for Unity's engine (UnityEngine): a plain replacement written for this project; it draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine;

// Advanced by Host.RunFrame.
public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float time { get; internal set; }
    public static float timeScale { get; set; } = 1f;
}

// Set by Host.SetKey, Host.SetMouseButton and Host.SetMousePosition; edges advance in Host.RunFrame.
public static class Input
{
    internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
    internal static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();
    internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
    internal static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
    internal static readonly HashSet<int> buttons = new HashSet<int>();

    public static Vector3 mousePosition { get; internal set; }

    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetKeyUp(KeyCode key) => up.Contains(key);
    public static bool GetMouseButton(int button) => buttons.Contains(button);

    internal static void AdvanceFrame()
    {
        down.Clear();
        up.Clear();
        foreach (KeyCode key in held)
        {
            if (!heldLastFrame.Contains(key))
            {
                down.Add(key);
            }
        }
        foreach (KeyCode key in heldLastFrame)
        {
            if (!held.Contains(key))
            {
                up.Add(key);
            }
        }
        heldLastFrame.Clear();
        heldLastFrame.UnionWith(held);
    }

    internal static void Reset()
    {
        held.Clear();
        heldLastFrame.Clear();
        down.Clear();
        up.Clear();
        buttons.Clear();
        mousePosition = Vector3.zero;
    }
}

/// <summary>
/// Unity's KeyCode has many more keys; this one defines only these five, with the same values as
/// Unity's.
/// </summary>
public enum KeyCode
{
    Space = 32,
    A = 97,
    D = 100,
    S = 115,
    W = 119
}

public static class Debug
{
    // Writes a line to the current standard output.
    public static void Log(object message)
    {
        Console.Out.WriteLine(message == null ? "Null" : message.ToString());
    }
}
