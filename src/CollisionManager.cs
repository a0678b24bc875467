using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the registered collision agents each frame and spaces them apart from each other and from
/// the walls.
/// </summary>
public class CollisionManager : MonoBehaviour
{
    public static CollisionManager instance;

    private List<CollisionAgent> agents = new List<CollisionAgent>();

    private void Awake()
    {
        instance = this;
    }

    public void RegisterAgent(CollisionAgent agent)
    {
        agents.Add(agent);
    }

    public void UnregisterAgent(CollisionAgent agent)
    {
        agents.Remove(agent);
    }

    private void Update()
    {
        List<CollisionAgent> active = agents.FindAll(agent => !agent.disabled);
        foreach (CollisionAgent agent in active)
        {
            agent.MoveUsingVelocity();
        }
        // Every agent detects its overlaps before any is spaced, so all the spacing comes from the
        // same positions.
        foreach (CollisionAgent agent in active)
        {
            agent.DetectAgentCollisions();
        }
        foreach (CollisionAgent agent in active)
        {
            agent.CollisionSpacing();
        }
    }
}
