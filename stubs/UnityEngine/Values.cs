// Stand-in for the Unity engine (not Unity's code): its value types and Mathf, with Unity's meaning.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2 (float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 operator + (Vector2 a, Vector2 b) { return new Vector2 (a.x + b.x, a.y + b.y); }
		public static Vector2 operator - (Vector2 a, Vector2 b) { return new Vector2 (a.x - b.x, a.y - b.y); }
		public static Vector2 operator * (Vector2 a, float k) { return new Vector2 (a.x * k, a.y * k); }
		public static Vector2 operator / (Vector2 a, float k) { return new Vector2 (a.x / k, a.y / k); }
		public static implicit operator Vector3 (Vector2 v) { return new Vector3 (v.x, v.y, 0); }
		public static implicit operator Vector2 (Vector3 v) { return new Vector2 (v.x, v.y); }

		public static float Distance (Vector2 a, Vector2 b)
		{
			return Mathf.Sqrt ((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
		}

		public override string ToString ()
		{
			return string.Format (CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3 (float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3 (0, 0, 0); } }
		public static Vector3 one { get { return new Vector3 (1, 1, 1); } }

		public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator * (Vector3 a, float k) { return new Vector3 (a.x * k, a.y * k, a.z * k); }

		public static Vector3 Scale (Vector3 a, Vector3 b) { return new Vector3 (a.x * b.x, a.y * b.y, a.z * b.z); }
		internal static Vector3 Divide (Vector3 a, Vector3 b) { return new Vector3 (a.x / b.x, a.y / b.y, a.z / b.z); }

		public override string ToString ()
		{
			return string.Format (CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
		}
	}

	// Holds Euler angles in degrees, each kept in [0, 360).
	public struct Quaternion
	{
		Vector3 _euler;

		public Vector3 eulerAngles
		{
			get { return _euler; }
			set { _euler = new Vector3 (Wrap (value.x), Wrap (value.y), Wrap (value.z)); }
		}

		static float Wrap (float angle)
		{
			angle %= 360f;
			return angle < 0 ? angle + 360f : angle;
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color (float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color (1, 1, 1, 1); } }
		public static Color yellow { get { return new Color (1, 0.92f, 0.016f, 1); } }

		public static bool operator == (Color x, Color y)
		{
			return Math.Abs (x.r - y.r) < 1e-5 && Math.Abs (x.g - y.g) < 1e-5 && Math.Abs (x.b - y.b) < 1e-5 && Math.Abs (x.a - y.a) < 1e-5;
		}

		public static bool operator != (Color x, Color y) { return !(x == y); }
		public override bool Equals (object o) { return o is Color c && this == c; }
		/// <summary>
		/// Every colour hashes to 0 in this stub, where Unity hashes the components.
		/// </summary>
		public override int GetHashCode () { return 0; }

		public override string ToString ()
		{
			return string.Format (CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}

	public struct Color32
	{
		public byte r, g, b, a;

		public Color32 (byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static implicit operator Color (Color32 c) { return new Color (c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }

		public static implicit operator Color32 (Color c)
		{
			return new Color32 (Byte (c.r), Byte (c.g), Byte (c.b), Byte (c.a));
		}

		internal static byte Byte (float f)
		{
			return (byte)Math.Round (Math.Clamp (f, 0f, 1f) * 255f);
		}
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect (float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public Vector2 size { get { return new Vector2 (width, height); } }
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public static float Sin (float f) { return (float)Math.Sin (f); }
		public static float Cos (float f) { return (float)Math.Cos (f); }
		public static float Sqrt (float f) { return (float)Math.Sqrt (f); }
		public static float Acos (float f) { return (float)Math.Acos (f); }
		public static float Asin (float f) { return (float)Math.Asin (f); }
		/// <summary>
		/// With no values these throw, as LINQ's Min and Max do on an empty sequence, where Unity's
		/// Mathf.Min and Mathf.Max return 0.
		/// </summary>
		public static float Min (params float[] values) { return values.Min (); }
		public static float Max (params float[] values) { return values.Max (); }
		public static float Abs (float f) { return Math.Abs (f); }
		public static int Abs (int i) { return Math.Abs (i); }
		public static int FloorToInt (float f) { return (int)Math.Floor (f); }
		public static float Clamp01 (float f) { return Math.Clamp (f, 0f, 1f); }
	}
}
