// Stand-in for DOTween's path plugin types: Path (DG.Tweening.Plugins.Core.PathCore), the waypoints
// a path tween follows, and PathOptions (DG.Tweening.Plugins.Options). The path is walked at an even
// speed: each stretch between two waypoints is measured with `resolution` samples (exactly when
// straight) and a progress k reaches the point at k times the whole length. A CatmullRom path
// passes through every waypoint, its ends repeating the first and last point.
using System;
using UnityEngine;

namespace DG.Tweening.Plugins.Core.PathCore
{
	public class Path
	{
		private readonly Vector3[] m_points;
		private readonly PathType m_type;
		private readonly int m_resolution;
		private readonly float[] m_lengths; // running length at the end of each stretch

		internal Path(PathType type, Vector3[] points, int resolution)
		{
			m_type = type;
			m_points = points;
			m_resolution = Math.Max(1, resolution);
			m_lengths = new float[Math.Max(0, points.Length - 1)];
			float total = 0f;
			for (int i = 0; i < m_lengths.Length; i++)
			{
				if (type == PathType.Linear)
					total += Vector3.Distance(points[i], points[i + 1]);
				else
				{
					Vector3 prev = points[i];
					for (int s = 1; s <= m_resolution; s++)
					{
						Vector3 next = point_on(i, (float)s / m_resolution);
						total += Vector3.Distance(prev, next);
						prev = next;
					}
				}
				m_lengths[i] = total;
			}
		}

		internal Vector3 point_at(float k)
		{
			if (m_points.Length == 1)
				return m_points[0];
			float total = m_lengths[m_lengths.Length - 1];
			if (total <= 0f)
				return m_points[0];
			float d = Mathf.Clamp(k, 0f, 1f) * total;
			int i = 0;
			while (i < m_lengths.Length - 1 && d > m_lengths[i])
				i++;
			float start = i == 0 ? 0f : m_lengths[i - 1];
			float len = m_lengths[i] - start;
			return point_on(i, len <= 0f ? 0f : (d - start) / len);
		}

		// Point at t (0..1) of the stretch from waypoint i to i + 1.
		private Vector3 point_on(int i, float t)
		{
			Vector3 p1 = m_points[i];
			Vector3 p2 = m_points[i + 1];
			if (m_type == PathType.Linear)
				return p1 + (p2 - p1) * t;
			Vector3 p0 = m_points[Math.Max(i - 1, 0)];
			Vector3 p3 = m_points[Math.Min(i + 2, m_points.Length - 1)];
			float t2 = t * t;
			float t3 = t2 * t;
			return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
		}
	}
}

namespace DG.Tweening.Plugins.Options
{
	public struct PathOptions
	{
		internal PathMode mode;
	}
}
