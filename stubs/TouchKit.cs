// Replacement for the TouchKit gesture library (not its code), written from the callers in
// src/PicSplitter.cs: a hidden behaviour feeds the registered recognizers from Input's touches
// each frame. src/TKGestureRecognizerState.cs is its state enum.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class TouchKit
{
	static List<TKAbstractGestureRecognizer> _recognizers = new List<TKAbstractGestureRecognizer> ();
	static Feeder _feeder;

	class Feeder : MonoBehaviour
	{
		void Update ()
		{
			Touch[] touches = Enumerable.Range (0, Input.touchCount).Select (Input.GetTouch).ToArray ();
			foreach (TKAbstractGestureRecognizer r in _recognizers.ToArray ())
				r.Feed (touches);
		}
	}

	// The feeder lives in the scene, so it is made again after a scene load.
	public static void addGestureRecognizer (TKAbstractGestureRecognizer recognizer)
	{
		if (!_feeder)
			_feeder = new GameObject ("TouchKit").AddComponent<Feeder> ();
		_recognizers.Add (recognizer);
	}

	public static void removeAllGestureRecognizers ()
	{
		_recognizers.Clear ();
	}
}

public abstract class TKAbstractGestureRecognizer
{
	public TKGestureRecognizerState state = TKGestureRecognizerState.Possible;
	protected Vector2 _centre;

	internal abstract void Feed (Touch[] touches);

	public Vector2 touchLocation ()
	{
		return _centre;
	}

	protected static bool Lifted (Touch t)
	{
		return t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
	}

	protected static Vector2 Centre (Touch[] touches)
	{
		return touches.Aggregate (new Vector2 (0, 0), (s, t) => s + t.position) / touches.Length;
	}
}

// Recognized once a touch has moved further than minPanDistance from where it began; from then on
// each move of the touches' centre is reported, until the last touch ends.
public class TKPanRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKPanRecognizer> gestureRecognizedEvent, gestureCompleteEvent;
	public Vector2 deltaTranslation;
	float _minPanDistance;
	Dictionary<int, Vector2> _starts = new Dictionary<int, Vector2> ();

	public TKPanRecognizer (float minPanDistance)
	{
		_minPanDistance = minPanDistance;
	}

	internal override void Feed (Touch[] touches)
	{
		if (touches.Length == 0)
			return;
		Vector2 centre = Centre (touches);
		if (touches.Length != _starts.Count)
			_centre = centre;
		foreach (Touch t in touches.Where (t => !_starts.ContainsKey (t.fingerId)))
			_starts[t.fingerId] = t.position;
		if (state == TKGestureRecognizerState.Possible && touches.Any (t => Vector2.Distance (t.position, _starts[t.fingerId]) > _minPanDistance))
			state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
		if (state == TKGestureRecognizerState.RecognizedAndStillRecognizing && Vector2.Distance (centre, _centre) > 0)
		{
			deltaTranslation = centre - _centre;
			_centre = centre;
			gestureRecognizedEvent?.Invoke (this);
		}
		_centre = centre;
		if (touches.All (Lifted))
		{
			if (state == TKGestureRecognizerState.RecognizedAndStillRecognizing)
				gestureCompleteEvent?.Invoke (this);
			state = TKGestureRecognizerState.Possible;
			_starts.Clear ();
		}
	}
}

// Two touches: each change of their distance is reported relative to the distance at the start.
public class TKPinchRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKPinchRecognizer> gestureRecognizedEvent, gestureCompleteEvent;
	public float deltaScale;
	float _startDistance, _lastDistance;

	internal override void Feed (Touch[] touches)
	{
		bool recognizing = state == TKGestureRecognizerState.RecognizedAndStillRecognizing;
		if (touches.Length != 2 || touches.Any (Lifted))
		{
			if (recognizing)
				gestureCompleteEvent?.Invoke (this);
			state = TKGestureRecognizerState.Possible;
			return;
		}
		float distance = Vector2.Distance (touches[0].position, touches[1].position);
		_centre = Centre (touches);
		if (!recognizing)
		{
			_startDistance = _lastDistance = distance;
			state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
		}
		else if (distance != _lastDistance)
		{
			deltaScale = (distance - _lastDistance) / _startDistance;
			_lastDistance = distance;
			gestureRecognizedEvent?.Invoke (this);
		}
	}
}

public struct TKRect
{
}

// Only so that PicSplitter's field compiles: nothing makes one.
public class TKAnyTouchRecognizer
{
	public TKRect? boundaryFrame;
}
