// A cannon tower (grades 1 and 2): an ArcherTower whose bullets are bombs (BltBomb).
public class CannonTower : ArcherTower
{
    protected override void init_unit()
    {
        m_unitType = E_UNIT_TYPE.TOWER;
        m_towerType = eTowerType.eTYPE_CANNON;
    }

    protected override string upgrade_key()
    {
        return "Cannon";
    }
}
