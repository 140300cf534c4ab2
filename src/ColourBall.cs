using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Palette swatch. Needs child objects "selected" and "colour" with Image components, and a
/// PicSplitter on the main camera.
/// </summary>
public class ColourBall : MonoBehaviour
{
	// Flag whether the ball is the currently selected ball
	bool _selected;

	// The image component of the selected image
	Image _imgSelected;

	// The image component of the colour ball
	Image _colourBall;

	// The RGBA colour to display
	Color32 _colour;

	void Awake ()
	{
		_imgSelected = transform.Find ("selected").GetComponent<Image> ();
		_colourBall = transform.Find ("colour").GetComponent<Image> ();
	}

	public void SetColour (Color32 c)
	{
		_colour = c;
		_colourBall.color = c;
	}

	public Color32 GetColour ()
	{
		return _colour;
	}

	public void SetSelected (bool state)
	{
		PicSplitter picSplitter = Camera.main.GetComponent<PicSplitter> ();

		// Selection changes are ignored while PicSplitter reports panning or scaling.
		if (picSplitter.IsPanningOrScaling () == false)
		{
			_selected = state;
			SetSelectedImageState ();
		}
	}

	void SetSelectedImageState ()
	{
		_imgSelected.enabled = _selected;
	}

	public void Select ()
	{
		// This array includes this ball. All balls are cleared before this one is set, so only one
		// stays selected.
		ColourBall[] c = transform.parent.gameObject.GetComponentsInChildren<ColourBall> ();

		foreach (ColourBall item in c)
			item.SetSelected (false);

		// Apply the colour to the current effect layer
		PicSplitter picSplitter = Camera.main.GetComponent<PicSplitter> ();
		// The colour is applied even if SetSelected then ignores the change.
		picSplitter.SetEffectLayerColour (_colour);

		SetSelected (true);
	}

	public void Unselect ()
	{
		SetSelected (false);
	}

	public bool IsSelected ()
	{
		return _selected;
	}
}
