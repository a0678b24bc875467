using UnityEngine;

/// <summary>
/// Highlights the enemy a transfer would go to: the living enemy nearest the mouse on the ground,
/// within the highlight radius (Main.allEnemies holds the loaded enemies only). The marker sits on it, and shrinks away when there is none.
/// </summary>
public class PlayerTransferTarget : MonoBehaviour
{
    public static PlayerTransferTarget instance;

    public Unit currentHighlight;
    [SerializeField] private float highlightRadius = 1.5f;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        Vector3 mouse = InputLibrary.MouseGroundPosition();
        currentHighlight = null;
        float closest = highlightRadius;
        foreach (Unit enemy in Main.allEnemies)
        {
            float distance = Vector3.Distance(enemy.GetPosition(), mouse);
            if (!enemy.dead && distance <= closest)
            {
                closest = distance;
                currentHighlight = enemy;
            }
        }

        if (currentHighlight != null)
        {
            transform.position = currentHighlight.transform.position;
            transform.localScale = Vector3.one;
        }
        else
        {
            transform.localScale = Vector3.zero;
        }
    }
}
