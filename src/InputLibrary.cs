using UnityEngine;

public class InputLibrary
{
    /// <summary>
    /// The point of the ground plane y = 0 under the mouse, on the main camera's ray.
    /// </summary>
    public static Vector3 MouseGroundPosition()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        return ray.origin + ray.direction * (-ray.origin.y / ray.direction.y);
    }
}
