using UnityEngine;

/// <summary>
/// Shows the player's transfer charge: the fill is one unit wide a point of charge, 4 when full.
/// </summary>
public class PlayerTransferBar : MonoBehaviour
{
    public static PlayerTransferBar instance;

    [SerializeField] private SpriteRenderer fill;

    private void Awake()
    {
        instance = this;
    }

    public void UpdateVisual(int charge)
    {
        fill.size = new Vector2(charge, fill.size.y);
    }
}
