// Stand-in for Unity's engine (UnityEngine): a plain replacement written for this project; it draws nothing.
using System.Collections.Generic;

namespace UnityEngine;

// Has no controller: it keeps its parameters and current state, and every clip lasts one second.
public class Animator : Behaviour
{
    private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
    private readonly HashSet<string> triggers = new HashSet<string>();
    private string stateName;
    private float stateStartTime;

    public AnimatorControllerParameter[] parameters => new AnimatorControllerParameter[0];

    public void Play(string stateName)
    {
        this.stateName = stateName;
        stateStartTime = Time.time;
    }

    /// <summary>
    /// The transition duration is ignored and the state switches at once, whereas Unity blends over
    /// that time.
    /// </summary>
    public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration)
    {
        Play(stateName);
    }

    public void SetFloat(string name, float value)
    {
        floats[name] = value;
    }

    public void SetTrigger(string name)
    {
        triggers.Add(name);
    }

    public void ResetTrigger(string name)
    {
        triggers.Remove(name);
    }

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
    {
        return new AnimatorStateInfo(Time.time - stateStartTime);
    }

    /// <summary>
    /// This is always false, even right after CrossFadeInFixedTime, whereas Unity reports true
    /// while a blend runs.
    /// </summary>
    public bool IsInTransition(int layerIndex)
    {
        return false;
    }

    internal override void CopyEngineState(Component source)
    {
        base.CopyEngineState(source);
        Animator other = (Animator)source;
        floats.Clear();
        foreach (KeyValuePair<string, float> pair in other.floats)
        {
            floats[pair.Key] = pair.Value;
        }
        triggers.Clear();
        triggers.UnionWith(other.triggers);
        stateName = other.stateName;
        stateStartTime = other.stateStartTime;
    }
}

public struct AnimatorStateInfo
{
    internal AnimatorStateInfo(float normalizedTime)
    {
        this.normalizedTime = normalizedTime;
    }

    public float normalizedTime { get; }
}

public class AnimatorControllerParameter
{
    public string name { get; set; }
    public AnimatorControllerParameterType type { get; set; }
}

public enum AnimatorControllerParameterType
{
    Float = 1,
    Int = 3,
    Bool = 4,
    Trigger = 9
}
