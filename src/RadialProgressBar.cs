using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Radial progress indicator. Needs a child "fill" with a radial Image. In loading mode it shows a
/// spinning quarter circle instead of the progress.
/// </summary>
public class RadialProgressBar : MonoBehaviour
{
	// Degrees per second that the spinner turns
	const float SPIN_SPEED = 360f;

	// The radial image whose fill shows the progress
	Image _fill;

	// Flag whether the endless spinner is shown instead of the progress
	bool _loading;

	void Awake ()
	{
		_fill = transform.Find ("fill").GetComponent<Image> ();
	}

	public void SetProgress (float complete)
	{
		_fill.fillAmount = Mathf.Clamp01 (complete);
	}

	public void SetLoadingMode (bool loading)
	{
		_loading = loading;
		_fill.fillAmount = loading ? 0.25f : 0f;
		_fill.transform.rotation = new Quaternion ();
	}

	void Update ()
	{
		if (_loading)
		{
			Quaternion spin = _fill.transform.rotation;
			Vector3 euler = spin.eulerAngles;
			euler.z -= SPIN_SPEED * Time.deltaTime;
			spin.eulerAngles = euler;
			_fill.transform.rotation = spin;
		}
	}
}
