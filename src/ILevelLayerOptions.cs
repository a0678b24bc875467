/// <summary>
/// The choices a level offers for an object, such as who controls a unit.
/// </summary>
public interface ILevelLayerOptions
{
    string[] GetOptions();
    int GetCurrentOption();
    void ApplyOption(int option);
}
