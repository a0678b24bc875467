using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CircularSearchArea : ISearchArea
{
    [SerializeField] private float radius;

    public CircularSearchArea(float radius)
    {
        this.radius = radius;
    }

    public List<Unit> GetTargets(Vector3 position, Vector3 direction, float ratio)
    {
        Vector3 center = new Vector3(position.x, 0, position.z);
        return Main.GetLoadedUnits().FindAll(unit => Vector3.Distance(unit.GetPosition(), center) <= radius * ratio);
    }

    public void PlaceSplat(Splat splat, Vector3 casterPosition, Vector3 offset, Vector3 direction, Transform follow)
    {
        splat.Place(casterPosition + offset, Quaternion.LookRotation(direction, Vector3.up), radius, follow);
    }
}
