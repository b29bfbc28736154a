/// <summary>
/// Something that can be damaged and destroyed: characters, squads and buildings.
/// </summary>
public interface IHealth
{
    bool isAlive { get; }
    float healthPercentage { get; }
    void TakeDamage(float amount, float coverMultiplier = 0.25f);
}
