using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One of the nine grid tiles, tile1 to tile9. Needs a child "selected" with an Image that shows
/// whether the tile is saved.
/// </summary>
public class Tile : MonoBehaviour
{
	// Flag whether the tile is selected for saving
	bool _selected;

	// The image component of the selected image
	Image _imgSelected;

	void Awake ()
	{
		_imgSelected = transform.Find ("selected").GetComponent<Image> ();
	}

	public void SetSelected (bool state)
	{
		_selected = state;
		_imgSelected.enabled = _selected;
	}

	public bool IsSelected ()
	{
		return _selected;
	}
}
