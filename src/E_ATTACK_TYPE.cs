// Attack kind of a unit (Agent.m_attackType); only the field type is used.
public enum E_ATTACK_TYPE
{
    NONE = 0,
}
