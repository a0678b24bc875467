/// <summary>
/// Lets the AI ask any Unit what the unit's own Apple or Pear class answers through IGiveAIInfo.
/// </summary>
public static class AIInfoExtensions
{
    public static float TimeToDanger(this Unit unit) { return ((IGiveAIInfo)unit).TimeToDanger(); }
    public static float AdvancedTimeToDanger(this Unit unit) { return ((IGiveAIInfo)unit).AdvancedTimeToDanger(); }
    public static bool CanParry(this Unit unit) { return ((IGiveAIInfo)unit).CanParry(); }
    public static bool CanBeParried(this Unit unit) { return ((IGiveAIInfo)unit).CanBeParried(); }
}
