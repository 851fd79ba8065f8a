using UnityEngine;

// A magic tower: an ArcherTower whose bullets are magic balls (BltMagic); a ball that hits slows
// its target by m_targetSpeedA for m_targetSpeedDuration seconds (KgGameLogic.finalize_magic).
public class MagicTower : ArcherTower
{
    public float m_targetSpeedA = 0f;
    public float m_targetSpeedDuration = 0f;

    protected override void init_unit()
    {
        m_unitType = E_UNIT_TYPE.TOWER;
        m_towerType = eTowerType.eTYPE_MAGIC;
    }

    protected override string upgrade_key()
    {
        return "Magic";
    }
}
