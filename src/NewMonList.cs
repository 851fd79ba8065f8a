using UnityEngine;

// Battle HUD list of the stage's new monsters (KgGameLogic.m_newMonList); nothing in the scripts reads it.
public class NewMonList : MonoBehaviour
{
}
