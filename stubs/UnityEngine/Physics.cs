// Stand-in for Unity's engine (UnityEngine): a plain replacement written for this project; it draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>
/// Unlike Unity's colliders, these have no enabled flag or isTrigger setting, so every collider on
/// an active scene object on a matching layer takes part in queries.
/// </summary>
public abstract class Collider : Component
{
    // Distance from the point to the collider's volume in world space (0 inside).
    internal abstract float Distance(Vector3 point);

    // Distance along the ray (unit direction) to where it enters the volume; false when it misses
    // or starts inside.
    internal abstract bool Intersect(Vector3 origin, Vector3 direction, out float distance);

    internal static float MaxAbs(Vector3 v)
    {
        return Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
    }
}

public class SphereCollider : Collider
{
    public float radius { get; set; } = 0.5f;
    public Vector3 center { get; set; } = Vector3.zero;

    internal Vector3 WorldCenter => transform.position + transform.rotation * Vector3.Scale(transform.lossyScale, center);
    internal float WorldRadius => radius * MaxAbs(transform.lossyScale);

    internal override float Distance(Vector3 point)
    {
        return Math.Max(0f, Vector3.Distance(point, WorldCenter) - WorldRadius);
    }

    internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance)
    {
        distance = 0f;
        Vector3 m = origin - WorldCenter;
        float r = WorldRadius;
        float b = Vector3.Dot(m, direction);
        float c = m.sqrMagnitude - r * r;
        if (c > 0f && b > 0f)
        {
            return false;
        }
        float discriminant = b * b - c;
        if (discriminant < 0f)
        {
            return false;
        }
        distance = -b - (float)Math.Sqrt(discriminant);
        return distance >= 0f;
    }

    internal override void CopyEngineState(Component source)
    {
        SphereCollider other = (SphereCollider)source;
        radius = other.radius;
        center = other.center;
    }
}

// Axis-aligned in world space: the transform's rotation is ignored.
public class BoxCollider : Collider
{
    public Vector3 size { get; set; } = Vector3.one;
    public Vector3 center { get; set; } = Vector3.zero;

    internal Vector3 WorldCenter => transform.position + Vector3.Scale(transform.lossyScale, center);

    internal Vector3 HalfExtents
    {
        get
        {
            Vector3 s = transform.lossyScale;
            return Vector3.Scale(size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))) / 2f;
        }
    }

    internal override float Distance(Vector3 point)
    {
        return Vector3.Distance(point, ClosestPoint(point));
    }

    // The point of the box nearest to the given point.
    private Vector3 ClosestPoint(Vector3 point)
    {
        Vector3 c = WorldCenter;
        Vector3 h = HalfExtents;
        return new Vector3(
            Mathf.Clamp(point.x, c.x - h.x, c.x + h.x),
            Mathf.Clamp(point.y, c.y - h.y, c.y + h.y),
            Mathf.Clamp(point.z, c.z - h.z, c.z + h.z));
    }

    internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance)
    {
        distance = 0f;
        Vector3 c = WorldCenter;
        Vector3 h = HalfExtents;
        float near = float.NegativeInfinity;
        float far = float.PositiveInfinity;
        for (int axis = 0; axis < 3; axis++)
        {
            float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
            float d = axis == 0 ? direction.x : axis == 1 ? direction.y : direction.z;
            float min = (axis == 0 ? c.x - h.x : axis == 1 ? c.y - h.y : c.z - h.z);
            float max = (axis == 0 ? c.x + h.x : axis == 1 ? c.y + h.y : c.z + h.z);
            if (d == 0f)
            {
                if (o < min || o > max)
                {
                    return false;
                }
                continue;
            }
            float t1 = (min - o) / d;
            float t2 = (max - o) / d;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
        }
        if (near > far || near < 0f)
        {
            // A miss, or the origin is inside the box.
            return false;
        }
        distance = near;
        return true;
    }

    internal override void CopyEngineState(Component source)
    {
        BoxCollider other = (BoxCollider)source;
        size = other.size;
        center = other.center;
    }
}

/// <summary>
/// Holds only the collider and the distance; Unity's also reports the hit point, the normal and
/// more.
/// </summary>
public struct RaycastHit
{
    public Collider collider { get; internal set; }
    public Transform transform => collider == null ? null : collider.transform;
    public float distance { get; set; }
}

public struct Ray
{
    public Ray(Vector3 origin, Vector3 direction)
    {
        this.origin = origin;
        this.direction = direction.normalized;
    }

    public Vector3 origin { get; set; }
    /// <summary>
    /// A value set here is kept as given; Unity's setter normalizes it, as this constructor does.
    /// </summary>
    public Vector3 direction { get; set; }
}

public static class Physics
{
    private const int AllLayers = ~0;

    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
    {
        return Raycast(origin, direction, out _, maxDistance, layerMask);
    }

    // The nearest collider hit within maxDistance; one that contains the origin is not hit.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = default(RaycastHit);
        Vector3 d = direction.normalized;
        if (d.sqrMagnitude == 0f)
        {
            return false;
        }
        bool hit = false;
        foreach (Collider collider in Candidates(layerMask))
        {
            if (collider.Intersect(origin, d, out float distance) && distance <= maxDistance && (!hit || distance < hitInfo.distance))
            {
                hit = true;
                hitInfo = new RaycastHit { collider = collider, distance = distance };
            }
        }
        return hit;
    }

    // Every collider that a sphere of that radius touches along the segment, with the distance of
    // first contact (0 when it overlaps at the start).
    public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
    {
        Vector3 d = direction.normalized;
        float length = d.sqrMagnitude == 0f ? 0f : Math.Max(0f, maxDistance);
        List<RaycastHit> hits = new List<RaycastHit>();
        foreach (Collider collider in Candidates(layerMask))
        {
            bool touches = collider is SphereCollider sphere
                ? SweepSphere(sphere, origin, d, length, radius, out float distance)
                : SweepConvex(collider, origin, d, length, radius, out distance);
            if (touches)
            {
                hits.Add(new RaycastHit { collider = collider, distance = distance });
            }
        }
        return hits.ToArray();
    }

    public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results)
    {
        return OverlapSphereNonAlloc(position, radius, results, AllLayers);
    }

    public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
    {
        int count = 0;
        foreach (Collider collider in Candidates(layerMask))
        {
            if (count >= results.Length)
            {
                break;
            }
            if (collider.Distance(position) < radius)
            {
                results[count++] = collider;
            }
        }
        return count;
    }

    private static IEnumerable<Collider> Candidates(int layerMask)
    {
        foreach (Collider collider in Scene.colliders.ToArray())
        {
            GameObject gameObject = collider.gameObject;
            if (gameObject.inScene && gameObject.activeInHierarchy && ((1 << gameObject.layer) & layerMask) != 0)
            {
                yield return collider;
            }
        }
    }

    private static bool SweepSphere(SphereCollider sphere, Vector3 origin, Vector3 d, float length, float radius, out float distance)
    {
        distance = 0f;
        Vector3 c = sphere.WorldCenter;
        float reach = radius + sphere.WorldRadius;
        Vector3 m = origin - c;
        float along = Mathf.Clamp(-Vector3.Dot(m, d), 0f, length);
        if (Vector3.Distance(origin + d * along, c) >= reach)
        {
            return false;
        }
        float c2 = m.sqrMagnitude - reach * reach;
        if (c2 < 0f)
        {
            return true;
        }
        float b = Vector3.Dot(m, d);
        distance = Math.Max(0f, -b - (float)Math.Sqrt(Math.Max(0f, b * b - c2)));
        return true;
    }

    // The distance from the moving centre to a convex volume is convex along the segment: find its
    // minimum by ternary search, then the first contact by bisection.
    private static bool SweepConvex(Collider collider, Vector3 origin, Vector3 d, float length, float radius, out float distance)
    {
        distance = 0f;
        if (collider.Distance(origin) < radius)
        {
            return true;
        }
        float lo = 0f;
        float hi = length;
        for (int i = 0; i < 100 && hi - lo > 1e-7f; i++)
        {
            float a = lo + (hi - lo) / 3f;
            float b = hi - (hi - lo) / 3f;
            if (collider.Distance(origin + d * a) < collider.Distance(origin + d * b))
            {
                hi = b;
            }
            else
            {
                lo = a;
            }
        }
        float best = (lo + hi) / 2f;
        if (collider.Distance(origin + d * length) < collider.Distance(origin + d * best))
        {
            best = length;
        }
        if (collider.Distance(origin + d * best) >= radius)
        {
            return false;
        }
        float outside = 0f;
        float inside = best;
        for (int i = 0; i < 60; i++)
        {
            float mid = (outside + inside) / 2f;
            if (collider.Distance(origin + d * mid) < radius)
            {
                inside = mid;
            }
            else
            {
                outside = mid;
            }
        }
        distance = inside;
        return true;
    }
}
