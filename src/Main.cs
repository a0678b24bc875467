using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The start of a level: loads every level object for play, counts the level time down and keeps
/// the player and the loaded enemies for everyone to reach.
/// </summary>
public class Main : MonoBehaviour
{
    public static Main instance;
    public static Unit player;
    public static List<Unit> allEnemies = new List<Unit>();
    public static bool transferMode;
    public static MouseTarget mouseTarget;

    public AbilityIcon leftAbilityIcon;
    public AbilityIcon rightAbilityIcon;
    [SerializeField] private MouseTarget levelMouseTarget;

    /// <summary>
    /// Seconds left in the level; the player dies when it runs out.
    /// </summary>
    public float levelTime = 120f;
    [SerializeField] private float transferTimeScale = 0.1f;
    private bool causeOfDeathShown;

    private void Awake()
    {
        instance = this;
        player = null;
        allEnemies = new List<Unit>();
        transferMode = false;
        mouseTarget = levelMouseTarget;
    }

    private void Start()
    {
        foreach (LevelLayerObject levelObject in FindObjectsOfType<LevelLayerObject>())
        {
            // A unit set to load for testing has loaded itself already.
            if (!levelObject.LoadedForPlay)
            {
                levelObject.LoadForPlay();
            }
        }
    }

    private void Update()
    {
        if (player == null)
        {
            return;
        }

        ShortenLevelTime(Time.deltaTime);
        if (levelTime <= 0 && player.LoadedForPlay && !player.dead)
        {
            player.Die();
        }

        if (!causeOfDeathShown && (player.dead || !player.LoadedForPlay))
        {
            causeOfDeathShown = true;
            Debug.Log(player.causeOfDeathCaster + " " + player.causeOfDeathAction);
        }
    }

    public void SwitchToTransferMode()
    {
        transferMode = true;
        Time.timeScale = transferTimeScale;
    }

    public void SwitchTimeBackToNormal()
    {
        transferMode = false;
        Time.timeScale = 1f;
    }

    public void ShortenLevelTime(float seconds)
    {
        levelTime = Mathf.Max(0, levelTime - seconds);
    }

    public void DisableAllEnemies()
    {
        foreach (Unit enemy in allEnemies)
        {
            enemy.disabled = true;
        }
    }

    public static List<Unit> FilterEnemiesByDistance(Vector3 position, float distance)
    {
        return allEnemies.FindAll(enemy => Vector3.Distance(enemy.transform.position, position) <= distance);
    }

    /// <summary>
    /// The units in play: the loaded enemies and the player while it is loaded.
    /// </summary>
    public static List<Unit> GetLoadedUnits()
    {
        List<Unit> units = new List<Unit>(allEnemies);
        if (player != null && player.LoadedForPlay)
        {
            units.Add(player);
        }
        return units;
    }
}
