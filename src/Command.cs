/*
 * One planned action: primary, secondary or movement, with a target whose meaning follows the
 * type.
 */
using System;
using UnityEngine;

[Serializable]
public struct Command
{
    public Vector3 target;
    public Type type;
    public Command(Type type, Vector3 target)
    {
        this.type = type;
        this.target = target;
    }

    public enum Type 
    {
        Primary = 0,
        Secondary = 1,
        Movement = 2
    }
}
