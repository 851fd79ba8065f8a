using UnityEngine;

// Marker on a path waypoint that towers must not aim at (Agent.calculate_closest_point_through_path).
public class UnAttackable : MonoBehaviour
{
}
