/*
 * Swaps black and white on a tray tab's icon and background to show selection. Select unselects
 * sibling tabs, then selects itself; a change is skipped during PicSplitter panning or scaling,
 * but the filter strip's position is still restored.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (RawImage))]
public class TrayTab : MonoBehaviour {
	private bool _selected = false;
	private RawImage _icon;
	private RawImage _background;
	public float lastScrollPosition = 0.0f;

	private void Awake() {
		// Expects a child named "icon" that carries a RawImage.
		_icon = transform.Find("icon").GetComponent<RawImage>();
		_background = gameObject.GetComponent<RawImage>();
	}

	public void SetSelected(bool state) {
		PicSplitter picSplitter = Camera.main.GetComponent<PicSplitter>();
		// Only the flag and colors are gated; the scroll restore below runs either way.
		if (!picSplitter.IsPanningOrScaling()) {
			_selected = state;
			SetSelectedImageState();
		}
		// restore the last position of the filters
		RectTransform scrollTransform = GameObject.Find("EffectLayerThumbs").GetComponent<RectTransform>();
		Vector3 newPosition = scrollTransform.position;
		newPosition.x = lastScrollPosition;
		scrollTransform.position = newPosition;
	}

	private void SetSelectedImageState() {
		if (_selected) {
			_icon.color = new Color32(0, 0, 0, 255);
			_background.color = new Color32(255, 255, 255, 255);
		} else {
			_icon.color = new Color32(255, 255, 255, 255);
			_background.color = new Color32(0, 0, 0, 255);
		}
	}

	public void Select() {
		TrayTab[] tabs = transform.parent.gameObject.GetComponentsInChildren<TrayTab>();
		// unselect all menu items
		foreach (TrayTab tab in tabs) {
			// Each call also moves the strip to that tab's saved x, which the final call
			// overrides.
			tab.SetSelected(false);
		}
		// select self
		SetSelected(true);
	}

	public void Unselect() {
		SetSelected(false);
	}

	public bool IsSelected() {
		return _selected;
	}
}
