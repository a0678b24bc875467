using UnityEngine;

/// <summary>
/// Flies along its direction at its speed for at most its distance, stopping early at a wall or at
/// an enemy of its caster when told to. Where it stops, its components act; then it is recycled.
/// </summary>
public class Missile : PooledObject
{
    [SerializeField] private float radius = 0.25f;

    private Unit caster;
    private MissileComponent[] components;
    private bool[] componentsDone;
    private float speed, distance, travelled, timeSinceStop;
    private bool stopOnUnits, stopOnWalls, stopped;
    private Vector3 direction;
    private Collider[] overlaps = new Collider[15];

    public void SetProperties(Unit caster, MissileComponent[] components, float speed, float distance, bool stopOnUnits, bool stopOnWalls)
    {
        this.caster = caster;
        this.components = components;
        this.speed = speed;
        this.distance = distance;
        this.stopOnUnits = stopOnUnits;
        this.stopOnWalls = stopOnWalls;
    }

    public void Launch(Vector3 position, Vector3 direction)
    {
        transform.position = position;
        this.direction = direction.normalized;
        travelled = 0;
        timeSinceStop = 0;
        stopped = false;
        componentsDone = new bool[components.Length];
    }

    private void Update()
    {
        if (stopped)
        {
            timeSinceStop += Time.deltaTime;
        }
        else
        {
            Fly();
        }

        if (stopped)
        {
            bool allDone = true;
            for (int i = 0; i < components.Length; i++)
            {
                componentsDone[i] = componentsDone[i] || components[i].OnStop(caster, transform.position, timeSinceStop);
                allDone = allDone && componentsDone[i];
            }
            if (allDone)
            {
                Recycle();
            }
        }
    }

    private void Fly()
    {
        float step = Mathf.Min(speed * Time.deltaTime, distance - travelled);
        RaycastHit hit;
        // The wall is searched at half a unit's height, as the collision agents probe it.
        if (stopOnWalls && Physics.Raycast(transform.position + Vector3.up * 0.5f, direction, out hit, step + radius, LayerLibrary.wallLayer))
        {
            step = Mathf.Max(0, hit.distance - radius);
            stopped = true;
        }
        transform.position += direction * step;
        travelled += step;
        stopped = stopped || travelled >= distance || (stopOnUnits && TouchesEnemy());
    }

    private bool TouchesEnemy()
    {
        int count = Physics.OverlapSphereNonAlloc(transform.position + Vector3.up * 0.5f, radius, overlaps);
        for (int i = 0; i < count; i++)
        {
            Unit unit = overlaps[i].GetComponent<Unit>();
            if (unit != null && unit.LoadedForPlay && unit.isPlayer != caster.isPlayer)
            {
                return true;
            }
        }
        return false;
    }
}
