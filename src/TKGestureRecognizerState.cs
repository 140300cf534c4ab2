/// <summary>
/// Lifecycle states of a gesture recognizer, with fixed integer values.
/// </summary>
public enum TKGestureRecognizerState
{
	Possible = 0,
	Began = 1,
	FailedOrEnded = 2,
	RecognizedAndStillRecognizing = 3,
	Recognized = 4
}
