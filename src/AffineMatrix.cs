/*
 * Represents a 2D affine transform as the matrix [a c e; b d f; 0 0 1], with a, b, c, d as the
 * linear part and e, f as the translation. Translate, Scale and Rotate each build a basic matrix
 * and post-multiply it through Multiply, returning a new matrix and leaving this one unchanged.
 * The get methods read values back out, and TransformPoint and TransformBBox apply the matrix.
 */
using UnityEngine;
using UnityEngine.UI;

public class AffineMatrix : MonoBehaviour
{

    public float a, b, c, d, e, f;

    public AffineMatrix (float a, float b, float c, float d, float e, float f)
    {
		this.a = a;
		this.b = b;
		this.c = c;
		this.d = d;
		this.e = e;
		this.f = f;
	}

	/// <summary>
	/// Starts as the identity, which maps every point to itself.
	/// </summary>
	public AffineMatrix ()
    {
		a = 1;
		b = 0;
		c = 0;
		d = 1;
		e = 0;
		f = 0;
	}

	public override string ToString ()
    {
		return a + ", " + b + ", " + c + ", " + d + ", " + e + ", " + f;
	}

	/// <summary>
	/// Returns this × matrix, so matrix acts on a point first and this acts second.
	/// </summary>
	public AffineMatrix Multiply (AffineMatrix matrix)
    {
		return new AffineMatrix (
			a * matrix.a + c * matrix.b,
			b * matrix.a + d * matrix.b,
			a * matrix.c + c * matrix.d,
			b * matrix.c + d * matrix.d,
			a * matrix.e + c * matrix.f + e,
			b * matrix.e + d * matrix.f + f
		);
	}

	/// <summary>
	/// Uses the closed-form 2×2 inverse and maps the negated translation through it; a zero
	/// determinant gives infinite or NaN entries.
	/// </summary>
	public AffineMatrix Inverse ()
    {
		float det = a * d - b * c;
		return new AffineMatrix (
			d / det,
			-b / det,
			-c / det,
			a / det,
			(c * f - d * e) / det,
			(b * e - a * f) / det
		);
	}

	/// <summary>
	/// Post-multiplying means the shift applies to points before the existing transform.
	/// </summary>
	public AffineMatrix Translate (float tx, float ty)
    {
		AffineMatrix t = new AffineMatrix (1, 0, 0, 1, tx, ty);
		return Multiply (t);
	}

	public AffineMatrix Scale (float sx, float sy)
    {
		AffineMatrix s = new AffineMatrix (sx, 0, 0, sy, 0, 0);
		return Multiply (s);
	}

	public AffineMatrix Scale (float sx, float sy, Vector2 pivot)
    {
		AffineMatrix s = new AffineMatrix (sx, 0, 0, sy, 0, 0);
		AffineMatrix toOrigin = new AffineMatrix (1, 0, 0, 1, pivot.x, pivot.y);
		AffineMatrix fromOrigin = new AffineMatrix (1, 0, 0, 1, -pivot.x, -pivot.y);
		// Moving the pivot to the origin, scaling, then moving it back keeps the pivot fixed.
		s = toOrigin.Multiply (s).Multiply (fromOrigin);
		return Multiply (s);
	}

	public AffineMatrix Rotate (float angle)
    {
		// Mathf.Sin and Mathf.Cos take radians.
		float sin = Mathf.Sin (angle);
		float cos = Mathf.Cos (angle);
		AffineMatrix r = new AffineMatrix (cos, sin, -sin, cos, 0, 0);
		return Multiply (r);
	}

	public AffineMatrix Rotate (float angle, Vector2 pivot)
    {
		float sin = Mathf.Sin (angle);
		float cos = Mathf.Cos (angle);
		AffineMatrix r = new AffineMatrix (cos, sin, -sin, cos, 0, 0);
		AffineMatrix toOrigin = new AffineMatrix (1, 0, 0, 1, pivot.x, pivot.y);
		AffineMatrix fromOrigin = new AffineMatrix (1, 0, 0, 1, -pivot.x, -pivot.y);
		r = toOrigin.Multiply (r).Multiply (fromOrigin);
		return Multiply (r);
	}

	public float getSx ()
    {
		// This is the length of the first column, so a mirrored axis still reads as positive.
		return Mathf.Sqrt (a * a + b * b);
	}

	public float getSy ()
    {
		return Mathf.Sqrt (c * c + d * d);
	}

	public float getTx ()
    {
		return e;
	}

	public float getTy ()
    {
		return f;
	}

	public float getRotation ()
    {
		float rotation = 0;
		float l = a * a + b * b;
		// Dividing the first column by its length gives the angle's cosine and sine, and the
		// clamps keep rounding from making Acos or Asin return NaN.
		float li = Mathf.Sqrt (1 / l);
		float cosAngle = a * li;
		float sinAngle = b * li;
        
		if (cosAngle > 1)
        {
			cosAngle = 1;
		}
		if (cosAngle < -1)
        {
			cosAngle = -1;
		}
		if (sinAngle > 1)
        {
			sinAngle = 1;
		}
		if (sinAngle < -1)
        {
			sinAngle = -1;
		}
		float angleFromCos = Mathf.Acos (cosAngle);
		float angleFromSin = Mathf.Asin (sinAngle);
		// Acos only covers 0 to π, so a negative sine picks the reflex angle, for example a = 0, b
		// = −1 gives 2π − π/2 = 3π/2.
		if (angleFromSin < 0)
        {
			rotation = 2 * Mathf.PI - angleFromCos;
		}
		else
        {
			rotation = angleFromCos;
		}
		return rotation;
	}

	/**
	 * Transform a point by the transformation of the matrix and returns it.
	 */

	public Vector2 TransformPoint (Vector2 p)
    {
		return new Vector2 (a * p.x + c * p.y + e, b * p.x + d * p.y + f);
	}

	/**
	 * Transform a point by the transformation of the matrix and returns it.
	 */

	public Vector2 TransformPoint (float x, float y)
    {
		return TransformPoint (new Vector2 (x, y));
	}

	public Rect TransformBBox (Rect bbox)
    {

		// Bounding box of the four transformed corners, exact for any affine matrix

		Vector2 leftTop = TransformPoint (bbox.x, bbox.y);
		Vector2 rightTop = TransformPoint (bbox.x + bbox.width, bbox.y);
		Vector2 leftBottom = TransformPoint (bbox.x, bbox.y + bbox.height);
		Vector2 rightBottom = TransformPoint (bbox.x + bbox.width, bbox.y + bbox.height);

		// Axis-alligned bounding box is the result of the transformation

		float x = Mathf.Min (leftTop.x, rightTop.x, leftBottom.x, rightBottom.x);
		float y = Mathf.Min (leftTop.y, rightTop.y, leftBottom.y, rightBottom.y);
		float w = Mathf.Max (leftTop.x, rightTop.x, leftBottom.x, rightBottom.x) - x;
		float h = Mathf.Max (leftTop.y, rightTop.y, leftBottom.y, rightBottom.y) - y;

		return new Rect (x, y, w, h);
	}

}
