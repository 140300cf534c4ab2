/*
 * Checks AffineMatrix from outside by chaining Translate, Rotate and Scale, by Multiply and
 * Inverse, by the pivot overloads and by the getters, comparing mapped points and read-back values
 * with worked ones.
 */
using UnityEngine;
using Xunit;

public class AffineMatrixTests
{
	/// <summary>
	/// Asserts to four decimal places, so float rounding after sines and cosines does not fail a
	/// test.
	/// </summary>
	static void Near (float expected, float actual) { Assert.Equal (expected, actual, 4); }

	static void Near (Vector2 expected, Vector2 actual)
	{
		Near (expected.x, actual.x);
		Near (expected.y, actual.y);
	}

	[Fact]
	public void ComposesTransformsAndReadsThemBack ()
	{
		AffineMatrix m = new AffineMatrix ().Translate (5, 7).Rotate (Mathf.PI / 2).Scale (2, 3);
		// Scale acts first, then the rotation, then the translation.
		Near (new Vector2 (5, 9), m.TransformPoint (1, 0));
		// (0, 1) scales to (0, 3), rotates a quarter turn to (-3, 0) and moves to (2, 7).
		Near (new Vector2 (2, 7), m.TransformPoint (new Vector2 (0, 1)));
		Near (2, m.getSx ());
		Near (3, m.getSy ());
		Near (5, m.getTx ());
		Near (7, m.getTy ());
		Near (Mathf.PI / 2, m.getRotation ());
		Rect box = new AffineMatrix ().Translate (1, 1).Scale (2, 3).TransformBBox (new Rect (0, 0, 1, 1));
		Assert.Equal (new Rect (1, 1, 2, 3), box);
		// The corners (0,0), (1,0), (0,2) and (1,2) turn to (0,0), (0,1), (-2,0) and (-2,1), so
		// the box starts at (-2, 0) and is 2 by 1.
		box = new AffineMatrix ().Rotate (Mathf.PI / 2).TransformBBox (new Rect (0, 0, 1, 2));
		Near (new Vector2 (-2, 0), new Vector2 (box.x, box.y));
		Near (new Vector2 (2, 1), new Vector2 (box.width, box.height));
	}

	[Fact]
	public void MultiplyAppliesTheArgumentFirstAndInverseUndoesIt ()
	{
		AffineMatrix t = new AffineMatrix (1, 0, 0, 1, 5, 7), s = new AffineMatrix (2, 0, 0, 3, 0, 0);
		// t.Multiply (s) scales (1, 1) to (2, 3) and then moves it to (7, 10); s.Multiply (t)
		// moves it to (6, 8) and then scales it to (12, 24).
		Near (new Vector2 (7, 10), t.Multiply (s).TransformPoint (1, 1));
		Near (new Vector2 (12, 24), s.Multiply (t).TransformPoint (1, 1));
		AffineMatrix m = new AffineMatrix (1, 2, 3, 4, 5, 6);
		Near (m.TransformPoint (2, 3), m.Multiply (s).Multiply (s.Inverse ()).TransformPoint (2, 3));
		Near (new Vector2 (1, 1), m.Inverse ().TransformPoint (m.TransformPoint (1, 1)));
	}

	[Fact]
	public void PivotFormsKeepThePivotFixed ()
	{
		Vector2 pivot = new Vector2 (1, 1);
		Near (pivot, new AffineMatrix ().Scale (2, 3, pivot).TransformPoint (pivot));
		// (2, 2) lies (1, 1) from the pivot, which scales to (2, 3) and lands at (3, 4).
		Near (new Vector2 (3, 4), new AffineMatrix ().Scale (2, 3, pivot).TransformPoint (2, 2));
		Near (pivot, new AffineMatrix ().Rotate (1.2f, pivot).TransformPoint (pivot));
		// (2, 1) lies (1, 0) from the pivot, and a half turn puts it at (-1, 0) from the pivot,
		// which is (0, 1).
		Near (new Vector2 (0, 1), new AffineMatrix ().Rotate (Mathf.PI, pivot).TransformPoint (2, 1));
	}

	[Fact]
	public void RotationIsFoundInEveryQuadrant ()
	{
		// Angles of 3.5 and 5 must come back as they are, not as negatives.
		foreach (float angle in new[] { 0f, 0.3f, 2f, 3.5f, 5f })
			Near (angle, new AffineMatrix ().Rotate (angle).Scale (2, 2).getRotation ());
	}
}
