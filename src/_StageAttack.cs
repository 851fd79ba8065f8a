/// <summary>
/// One monster of a wave: which one and its delay.
/// </summary>
public class _StageAttack
{
    public float fDelay;
    public string strMonName;
    public bool isLastAttackInThisWave;
}
