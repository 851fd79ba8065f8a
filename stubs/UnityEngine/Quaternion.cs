// Stand-in for UnityEngine.Quaternion (Unity engine): a rotation, built from Euler angles (Unity's Z, X, Y order).
using System;

namespace UnityEngine
{
	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		internal static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion Euler(Vector3 euler)
		{
			// Unity applies Z, then X, then Y: q = qy * qx * qz
			Quaternion qx = Axis(euler.x * Mathf.Deg2Rad, 1f, 0f, 0f);
			Quaternion qy = Axis(euler.y * Mathf.Deg2Rad, 0f, 1f, 0f);
			Quaternion qz = Axis(euler.z * Mathf.Deg2Rad, 0f, 0f, 1f);
			return Multiply(Multiply(qy, qx), qz);
		}

		static Quaternion Axis(float rad, float ax, float ay, float az)
		{
			float s = (float)Math.Sin(rad * 0.5f);
			return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(rad * 0.5f));
		}

		public Vector3 eulerAngles
		{
			get
			{
				// inverse of Euler() for the ZXY order
				double sx = 2.0 * (w * x - y * z);
				sx = Math.Max(-1.0, Math.Min(1.0, sx));
				double ex = Math.Asin(sx);
				double ey, ez;
				if (Math.Abs(sx) < 0.9999999)
				{
					ey = Math.Atan2(2.0 * (x * z + w * y), 1.0 - 2.0 * (x * x + y * y));
					ez = Math.Atan2(2.0 * (x * y + w * z), 1.0 - 2.0 * (x * x + z * z));
				}
				else
				{
					ey = Math.Atan2(-2.0 * (x * z - w * y), 1.0 - 2.0 * (y * y + z * z));
					ez = 0.0;
				}
				return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
			}
		}

		static float Wrap(double rad)
		{
			double deg = rad * (180.0 / Math.PI);
			deg %= 360.0;
			if (deg < 0.0) deg += 360.0;
			if (deg > 359.9999) deg = 0.0;
			return (float)deg;
		}

		/// <summary>
		/// Unity offers this product as operator *; the stub has only this internal method.
		/// </summary>
		internal static Quaternion Multiply(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		internal static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
	}
}
