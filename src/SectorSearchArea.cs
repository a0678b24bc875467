/*
 * Picks every loaded unit within a radius of a position and within half the arc of the direction.
 * PlaceSplat lays a splat sized by the radius.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A circle's sector: angle, in radians, is its whole arc, centred on the direction.
/// </summary>
public class SectorSearchArea : ISearchArea
{
    private float radius;
    private float angle;

    public SectorSearchArea(float radius, float angle)
    {
        this.radius = radius;
        this.angle = angle;
    }

    /// <summary>
    /// The ratio shrinks the radius but not the arc. With angle π/2, a unit counts if it lies up to
    /// 45° on either side of the facing.
    /// </summary>
    public List<Unit> GetTargets(Vector3 position, Vector3 direction, float ratio)
    {
        Vector3 center = new Vector3(position.x, 0, position.z);
        Vector3 facing = new Vector3(direction.x, 0, direction.z);
        // Vector3.Angle returns degrees, so the result is converted to radians before it is
        // compared with half the arc.
        return Main.GetLoadedUnits().FindAll(unit => Vector3.Distance(unit.GetPosition(), center) <= radius * ratio
            && Vector3.Angle(facing, unit.GetPosition() - center) * Mathf.Deg2Rad <= angle / 2);
    }

    public void PlaceSplat(Splat splat, Vector3 casterPosition, Vector3 offset, Vector3 direction, Transform follow)
    {
        // Only the radius goes to the splat; the arc angle is not passed on.
        splat.Place(casterPosition + offset, Quaternion.LookRotation(direction, Vector3.up), radius, follow);
    }
}
