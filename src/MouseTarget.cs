using UnityEngine;

/// <summary>
/// The marker at the mouse that grows while the player charges the primary action.
/// </summary>
public class MouseTarget : MonoBehaviour
{
    public void SetSize(float size)
    {
        transform.localScale = Vector3.one * size;
    }
}
