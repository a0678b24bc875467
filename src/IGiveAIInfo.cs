/// <summary>
/// What the AI reads of a unit to time its attacks, dodges and parries.
/// </summary>
public interface IGiveAIInfo
{
    float TimeToDanger();
    float AdvancedTimeToDanger();
    bool CanParry();
    bool CanBeParried();
}
