using UnityEngine;

/// <summary>
/// An ability's icon; its fill shows the share of the cooldown left.
/// </summary>
public class AbilityIcon : MonoBehaviour
{
    [SerializeField] private SpriteRenderer sr;

    public void UpdateFill(float ratio)
    {
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        sr.GetPropertyBlock(propertyBlock);
        propertyBlock.SetFloat("_FillAmount", ratio);
        sr.SetPropertyBlock(propertyBlock);
    }
}
