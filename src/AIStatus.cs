/*
 * Pairs a unit with a pathing agent kept in a static dictionary keyed by unit, so every AIStatus
 * for the same unit shares one agent, created on first use.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIStatus
{
    static Dictionary<Unit, PathingAgent> agents = new Dictionary<Unit, PathingAgent>();
    public Unit caster;
    public PathingAgent agent;

    public AIStatus(Unit caster)
    {
        this.caster = caster;
        if(!agents.ContainsKey(caster))
        {
            agents.Add(caster, new PathingAgent(caster.GetCollisionAgent().GetColliderRadius(), caster.GetCollisionAgent()));
        }
        agent = agents[caster];
    }

    public float GetReactionTime()
    {
        return caster.GetReactionTime();
    }
}
