// Kind of a battle unit. The order matters: kinds below TOWER register as attackers on their
// target (Agent.set_target), and NORMAL and above are monsters (Agent.damage casts them to MonProc).
public enum E_UNIT_TYPE
{
    WARRIOR = 0,    // barrack soldiers and mercenaries
    HERO,
    NORMAL,         // monsters
    TOWER,
}
