using System;

// A target candidate with its sort key (distance or list index); sorted ascending by key.
public class Target : IComparable<Target>
{
    public Agent m_agent;
    public float m_key;

    public Target(Agent agent, float key)
    {
        m_agent = agent;
        m_key = key;
    }

    public int CompareTo(Target other)
    {
        return m_key.CompareTo(other.m_key);
    }
}
