/*
 * Tints a unit by writing "_Color" through material property blocks on two renderer groups, A and
 * B. The player gets fixed colors, and AI units get a color pair picked by difficulty.
 */
using UnityEngine;

public class UnitMaterials : MonoBehaviour
{
    [SerializeField] private MeshRenderer[] ARenderers;
    [SerializeField] private MeshRenderer[] BRenderers;
    [SerializeField] private Color[] AColors;
    [SerializeField] private Color[] BColors;
    [SerializeField] private Color playerAColor;
    [SerializeField] private Color playerBColor;

    public void SetPlayerMaterial()
    {
        for (int i = 0; i < ARenderers.Length; i++)
        {
            SetRendererProperty(ARenderers[i], playerAColor);
        }
        for (int i = 0; i < BRenderers.Length; i++)
        {
            SetRendererProperty(BRenderers[i], playerBColor);
        }
    }

    public void SetAIMaterial(int AIDifficulty)
    {
        int index = AIDifficultyToMaterialIndex(AIDifficulty);
        for (int i = 0; i < ARenderers.Length; i++)
        {
            SetRendererProperty(ARenderers[i], AColors[index]);
        }
        for (int i = 0; i < BRenderers.Length; i++)
        {
            SetRendererProperty(BRenderers[i], BColors[index]);
        }
    }

    private void SetRendererProperty(MeshRenderer renderer, Color color)
    {
        // Reads the existing block first, so other per-renderer overrides survive and only the
        // color changes.
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetColor("_Color", color);
        renderer.SetPropertyBlock(propertyBlock);
    }

    private int AIDifficultyToMaterialIndex(int difficulty)
    {
        // Difficulties 3 and 4 map to indices 1 and 2; every other difficulty, including the
        // default -1, uses index 0.
        if (difficulty <= 2 || difficulty >= 5)
        {
            return 0;
        }
        return difficulty - 2;
    }
}
