using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shape an action searches for its targets and shows with its marker.
/// </summary>
public interface ISearchArea
{
    /// <summary>
    /// The units in play inside the area at that position, facing that direction; ratio, the share
    /// of the stage gone by, scales the area's reach.
    /// </summary>
    List<Unit> GetTargets(Vector3 position, Vector3 direction, float ratio);

    /// <summary>
    /// Puts the marker at the caster plus the offset, turned to the direction and sized to the area,
    /// following follow when one is given.
    /// </summary>
    void PlaceSplat(Splat splat, Vector3 casterPosition, Vector3 offset, Vector3 direction, Transform follow);
}
