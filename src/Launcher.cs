using UnityEngine;

// Marks a point on a tower where its bullets leave from (Agent.m_launchers).
public class Launcher : MonoBehaviour
{
}
