using UnityEngine;

/// <summary>
/// A unit's health bar: the fill is one unit wide a point of health, and one stun marker shows the
/// stun and, in another colour, the stun recovery.
/// </summary>
public class HPBar : MonoBehaviour
{
    [SerializeField] private SpriteRenderer frame;
    [SerializeField] private SpriteRenderer fill;
    [SerializeField] private SpriteRenderer stunMarker;
    [SerializeField] private Color stunColor = new Color(1, 0.8f, 0);
    [SerializeField] private Color stunRecoveryColor = new Color(0.5f, 0.5f, 0.5f);
    [SerializeField] private Vector3 offset = new Vector3(0, 2, 0);

    public void Setup(int maxHealth)
    {
        frame.size = new Vector2(maxHealth, frame.size.y);
    }

    public void UpdateVisual(int health)
    {
        fill.size = new Vector2(Mathf.Max(0, health), fill.size.y);
    }

    public void ShowStun()
    {
        stunMarker.gameObject.SetActive(true);
        stunMarker.color = stunColor;
    }

    public void ShowStunRecovery()
    {
        stunMarker.gameObject.SetActive(true);
        stunMarker.color = stunRecoveryColor;
    }

    public void HideStun()
    {
        stunMarker.gameObject.SetActive(false);
    }

    public void Follow(Transform target)
    {
        transform.position = target.position + offset;
    }
}
