using System.Collections.Generic;

/// <summary>
/// The attacks of a wave on one path (id 1-based, also the start button id).
/// </summary>
public class _StagePathAttack
{
    public int id;
    public List<_StageAttack> listttacks = new List<_StageAttack>();
}
