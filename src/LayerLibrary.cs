/// <summary>
/// The layer masks of the level's ground and walls: the ground is on layer 8, the walls on layer 9.
/// </summary>
public class LayerLibrary
{
    public const int terrainLayer = 1 << 8;
    public const int wallLayer = 1 << 9;
}
