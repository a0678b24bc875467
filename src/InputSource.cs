using UnityEngine;

/// <summary>
/// What drives a unit: the player's controls or an AI.
/// </summary>
public interface InputSource
{
    Vector3 GetControlAxes();
    Vector3 GetActionTarget();
    bool GetPrimaryInput();
    bool GetSecondaryInput();
}
