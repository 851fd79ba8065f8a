using System.Collections.Generic;

/// <summary>
/// One wave: the attacks on each path; fTimeScale multiplies every attack delay.
/// </summary>
public class _StageWave
{
    public float fTimeScale = 1f;
    public List<_StagePathAttack> listPathAttacks = new List<_StagePathAttack>();
}
