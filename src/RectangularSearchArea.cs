/*
 * Picks every loaded unit inside a flat rectangle that starts at a position and runs along a
 * direction. PlaceSplat lays a splat over the same rectangle. Both methods use only the stored
 * width and length.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A rectangle that starts at the position and reaches length along the direction, width wide.
/// </summary>
public class RectangularSearchArea : ISearchArea
{
    private float width;
    private float length;

    public RectangularSearchArea(float width, float length)
    {
        this.width = width;
        this.length = length;
    }

    /// <summary>
    /// The ratio scales the reach ahead but not the width. With length 4 and ratio 0.5, a unit
    /// counts if it lies 0 to 2 ahead of the start and no more than width/2 to either side.
    /// </summary>
    public List<Unit> GetTargets(Vector3 position, Vector3 direction, float ratio)
    {
        Vector3 start = new Vector3(position.x, 0, position.z);
        Vector3 forward = new Vector3(direction.x, 0, direction.z).normalized;
        // The side axis is perpendicular to forward on the ground. Both dot products therefore use
        // flat axes, so a unit's height never counts.
        Vector3 side = Vector3.Cross(Vector3.up, forward);
        // If the direction has no horizontal part, forward normalizes to zero. Then along and the
        // side distance are 0 for every unit, so every loaded unit matches.
        return Main.GetLoadedUnits().FindAll(unit =>
        {
            float along = Vector3.Dot(unit.GetPosition() - start, forward);
            return along >= 0 && along <= length * ratio && Mathf.Abs(Vector3.Dot(unit.GetPosition() - start, side)) <= width / 2;
        });
    }

    public void PlaceSplat(Splat splat, Vector3 casterPosition, Vector3 offset, Vector3 direction, Transform follow)
    {
        // The splat always gets the full width and length, with no ratio applied.
        splat.Place(casterPosition + offset, Quaternion.LookRotation(direction, Vector3.up), 1f, follow);
        splat.SetSize(width, length);
    }
}
