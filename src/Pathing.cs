using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Covers the level's ground with a grid of points and finds shortest paths over the points that a
/// unit of a given radius can stand on, around holes and walls.
/// </summary>
public class Pathing : MonoBehaviour
{
    public struct Point
    {
        public Vector3 pos;
        public int x, z;
    }

    public static Pathing instance;

    [SerializeField] private Vector3 min = new Vector3(-10, 0, -10);
    [SerializeField] private Vector3 max = new Vector3(10, 0, 10);
    [SerializeField] private float spacing = 0.5f;

    /// <summary>
    /// Which grid points are pathable, by unit radius; the level does not change while it is played.
    /// </summary>
    private Dictionary<float, bool[,]> pathableByRadius = new Dictionary<float, bool[,]>();

    private const float holeCheckStep = 0.25f;

    private void Awake()
    {
        instance = this;
    }

    private int SizeX { get { return Mathf.FloorToInt((max.x - min.x) / spacing) + 1; } }
    private int SizeZ { get { return Mathf.FloorToInt((max.z - min.z) / spacing) + 1; } }

    private Point GetPoint(int x, int z)
    {
        return new Point { pos = new Vector3(min.x + x * spacing, 0, min.z + z * spacing), x = x, z = z };
    }

    private bool[,] GetPathable(float radius)
    {
        if (!pathableByRadius.TryGetValue(radius, out bool[,] pathable))
        {
            pathable = new bool[SizeX, SizeZ];
            for (int x = 0; x < SizeX; x++)
            {
                for (int z = 0; z < SizeZ; z++)
                {
                    pathable[x, z] = IsPathable(GetPoint(x, z).pos, radius);
                }
            }
            pathableByRadius[radius] = pathable;
        }
        return pathable;
    }

    /// <summary>
    /// The pathable grid point nearest the position; the default point when none is pathable.
    /// </summary>
    public Point GetClosestPoint(Vector3 position, float radius)
    {
        bool[,] pathable = GetPathable(radius);
        Point closest = default(Point);
        float closestDistance = Mathf.Infinity;
        for (int x = 0; x < SizeX; x++)
        {
            for (int z = 0; z < SizeZ; z++)
            {
                float distance = Vector3.Distance(GetPoint(x, z).pos, new Vector3(position.x, 0, position.z));
                if (pathable[x, z] && distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = GetPoint(x, z);
                }
            }
        }
        return closest;
    }

    /// <summary>
    /// A shortest path (A*) over the pathable grid points from the point nearest from to the point
    /// nearest to; null when there is none.
    /// </summary>
    public List<Vector3> FindPath(Vector3 from, Vector3 to, float radius)
    {
        bool[,] pathable = GetPathable(radius);
        Point start = GetClosestPoint(from, radius);
        Point goal = GetClosestPoint(to, radius);
        if (!pathable[start.x, start.z] || !pathable[goal.x, goal.z])
        {
            return null;
        }

        float[,] cost = new float[SizeX, SizeZ];
        Point?[,] cameFrom = new Point?[SizeX, SizeZ];
        for (int x = 0; x < SizeX; x++)
        {
            for (int z = 0; z < SizeZ; z++)
            {
                cost[x, z] = Mathf.Infinity;
            }
        }
        cost[start.x, start.z] = 0;
        System.Collections.Generic.PriorityQueue<Point, float> open = new System.Collections.Generic.PriorityQueue<Point, float>();
        open.Enqueue(start, Vector3.Distance(start.pos, goal.pos));

        while (open.Count > 0)
        {
            Point current = open.Dequeue();
            if (current.x == goal.x && current.z == goal.z)
            {
                List<Vector3> path = new List<Vector3>();
                for (Point? step = current; step.HasValue; step = cameFrom[step.Value.x, step.Value.z])
                {
                    path.Insert(0, step.Value.pos);
                }
                return path;
            }

            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dz = -1; dz <= 1; dz++)
                {
                    int x = current.x + dx, z = current.z + dz;
                    // A diagonal step needs both points beside it, so no path cuts a wall's corner.
                    if ((dx == 0 && dz == 0) || x < 0 || z < 0 || x >= SizeX || z >= SizeZ || !pathable[x, z]
                        || !pathable[current.x + dx, current.z] || !pathable[current.x, current.z + dz])
                    {
                        continue;
                    }
                    float newCost = cost[current.x, current.z] + spacing * Mathf.Sqrt(dx * dx + dz * dz);
                    if (newCost < cost[x, z])
                    {
                        cost[x, z] = newCost;
                        cameFrom[x, z] = current;
                        Point next = GetPoint(x, z);
                        open.Enqueue(next, newCost + Vector3.Distance(next.pos, goal.pos));
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Ground under the position, by the terrain raycast that Unit.CheckForFall uses, and no wall
    /// within the radius.
    /// </summary>
    public static bool IsPathable(Vector3 position, float radius)
    {
        return HasGround(position)
            && Physics.OverlapSphereNonAlloc(position + Vector3.up * 0.5f, radius, new Collider[1], LayerLibrary.wallLayer) == 0;
    }

    private static bool HasGround(Vector3 position)
    {
        return Physics.Raycast(position + Vector3.up, Vector3.down, 10f, LayerLibrary.terrainLayer);
    }

    /// <summary>
    /// Ground all along the straight line, as the terrain raycast finds it under its centre.
    /// </summary>
    public static bool DirectPathHasNoHoles(Vector3 from, Vector3 to, float radius)
    {
        float distance = Vector3.Distance(from, to);
        for (float travelled = 0; travelled < distance + holeCheckStep; travelled += holeCheckStep)
        {
            if (!HasGround(Vector3.MoveTowards(from, to, travelled)))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// No wall touches the line swept by a unit of that radius, at half a unit's height as the
    /// collision agents probe walls.
    /// </summary>
    public static bool DirectPathHasNoWalls(Vector3 from, Vector3 to, float radius)
    {
        return Physics.SphereCastAll(from + Vector3.up * 0.5f, radius, to - from, Vector3.Distance(from, to), LayerLibrary.wallLayer).Length == 0;
    }

    public static bool DirectPathIsPathable(Vector3 from, Vector3 to, float radius)
    {
        return DirectPathHasNoHoles(from, to, radius) && DirectPathHasNoWalls(from, to, radius);
    }
}
