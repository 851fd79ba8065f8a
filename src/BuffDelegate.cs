// Buff callback of a unit (Agent.OnBuff / Agent.OnBuffUI).
public delegate void BuffDelegate(Agent target);
