using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Steers one AI unit: straight at the target when nothing is in the way, else along a shortest
/// path over Pathing's grid.
/// </summary>
public class PathingAgent
{
    private float radius;
    private CollisionAgent collisionAgent;

    public PathingAgent(float radius, CollisionAgent collisionAgent)
    {
        this.radius = radius;
        this.collisionAgent = collisionAgent;
    }

    public Vector3 GetPathingMovement(Transform target)
    {
        return GetPathingMovement(target.position);
    }

    /// <summary>
    /// The flat control direction toward the target, or zero when there is no way.
    /// </summary>
    public Vector3 GetPathingMovement(Vector3 target)
    {
        Vector3 position = new Vector3(collisionAgent.transform.position.x, 0, collisionAgent.transform.position.z);
        target = new Vector3(target.x, 0, target.z);
        if (Pathing.DirectPathIsPathable(position, target, radius))
        {
            return (target - position).normalized;
        }

        List<Vector3> path = Pathing.instance.FindPath(position, target, radius);
        if (path == null)
        {
            return Vector3.zero;
        }
        // Heads for the furthest point of the path that can be reached in a straight line.
        for (int i = path.Count - 1; i > 0; i--)
        {
            if (Pathing.DirectPathIsPathable(position, path[i], radius))
            {
                return (path[i] - position).normalized;
            }
        }
        return (path[0] - position).normalized;
    }
}
