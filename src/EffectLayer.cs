using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Selectable effect thumbnail. Needs a child "enabled" with an Image, and a PicSplitter on the
/// main camera.
/// </summary>
public class EffectLayer : MonoBehaviour
{
    // Is this layer a mask?
    public const int LAYER_TYPE_MASK = 1;

    // Is this layer a hue?
    public const int LAYER_TYPE_HUE = 2;

    // Is this layer an overlay?
    public const int LAYER_TYPE_OVERLAY = 3;

    // Filename prefix for masks
    public const string LAYER_PREFIX_MASK = "frame";

    // Filename prefix for hues
    public const string LAYER_PREFIX_HUE = "hue";

    // Filename prefix for overlays
    public const string LAYER_PREFIX_OVERLAY = "overlay";

    // Layer type identifying which object this layer modifies
    int _layerType;

    // Name for the layer used as the image filename and as a
    // pointer to the effect geometry
    string _label;

    // Name of the mask image
    string _previewPath;
    string _nativePath;

    // Flag for whether this layer requires the user to purchase Pro
    bool _proRequired;

    // Flag for whether this layer is currently selected
    bool _selected;

    // Image to indicate if the layer is selected
    Image _imgSelected;

    // Object containing the target image on which the effect is applied to
    GameObject _targetImage;

    // Set opacity
    float _opacity = 1;

    // RGBA values to override the default
    Color _colour = new Color (0, 0, 0, 1);

    // Starting colour for gradient
    Color _colourFrom = new Color (1, 1, 1, 1);

    // End colour for gradient
    Color _colourTo = new Color (0, 0, 0, 1);

    // Maximum recommended opacity for the layer
    int _maxOpacitySlider = 1;

    public EffectLayer ()
    {
    }

    public EffectLayer (int layerType, string label, GameObject targetImage, bool proRequired)
    {
        SetupLayer (layerType, label, targetImage, proRequired);
    }

    void Awake ()
    {
        _imgSelected = transform.Find ("enabled").GetComponent<Image> ();
    }

    /// <summary>
    /// Example: mask "star" gives masks/star.png, masks/star-inverted.png and the thumbnail
    /// thumbs/masks/star. Hues have no native path. An unknown type leaves the paths unchanged and
    /// loads no thumbnail.
    /// </summary>
    public void SetupLayer (int layerType, string label, GameObject targetImage, bool proRequired)
    {
        _layerType = layerType;
        _label = label;
        _targetImage = targetImage;
        _proRequired = proRequired;

        string folder = null;

        switch (layerType)
        {
            case LAYER_TYPE_MASK:
                _previewPath = "masks/" + label + ".png";
                _nativePath = "masks/" + label + "-inverted.png";
                folder = "masks";
                _maxOpacitySlider = 1;
                break;

            case LAYER_TYPE_HUE:
                _previewPath = "hues/" + label + ".png";
                _nativePath = null;
                folder = "hues";
                _maxOpacitySlider = 1;
                break;

            case LAYER_TYPE_OVERLAY:
                _previewPath = "overlays/" + label + ".png";
                _nativePath = "overlays/" + label + ".png";
                folder = "overlays";
                _maxOpacitySlider = 1;
                break;
        }

        // A layer made with new has no game object, and so no thumbnail to set.
        if (folder != null && gameObject != null)
        {
            Sprite s = Resources.Load<Sprite>("thumbs/" + folder + "/" + label);
            // Resources.Load returns null for a missing thumbnail, which clears the sprite.
            gameObject.GetComponent<Image>().sprite = s;
        }
    }

    public void SetColour (Color c)
    {
        _colour = c;
        // The alpha of c replaces the image's current alpha; _opacity stays unchanged.
        _targetImage.GetComponent<RawImage>().color = c;
    }

    public void SetOpacity (float o)
    {
        // RGB is read from the image rather than from _colour, and _colour then mirrors the image.
        Color c = _targetImage.GetComponent<RawImage>().color;
        c = new Color (c.r, c.g, c.b, o);

        _opacity = o;
        _colour = c;

        _targetImage.GetComponent<RawImage>().color = c;
    }

    public void SetGradientFrom (Color c)
    {
        _colourFrom = c;
    }

    public void SetGradientTo (Color c)
    {
        _colourTo = c;
    }

    public string GetPreviewPath ()
    {
        return _previewPath;
    }

    public string GetNativePath ()
    {
        return _nativePath;
    }

    public Color GetColour ()
    {
        return _colour;
    }
	
    public float GetOpacity ()
    {
        return _opacity;
    }

    public Color GetGradientFrom ()
    {
        return _colourFrom;
    }

    public Color GetGradientTo ()
    {
        return _colourTo;
    }

    public int GetLayerType ()
    {
        return _layerType;
    }

    public string GetLabel ()
    {
        return _label;
    }

    public GameObject GetTargetImage ()
    {
        return _targetImage;
    }

    public bool IsProRequired ()
    {
        return _proRequired;
    }

    private void ActivateLayer ()
    {
        PicSplitter picSplitter = Camera.main.GetComponent<PicSplitter> ();
        picSplitter.SetEffectLayer (this);
    }

    public void SetSelected (bool state)
    {
        _selected = state;
        _imgSelected.enabled = _selected;

        // Only selecting notifies PicSplitter; deselecting does not.
        if (state)
            ActivateLayer ();
    }

    public void Select ()
    {
        // This array includes this layer. Clearing runs first so that the final SetSelected(true)
        // is not undone.
        EffectLayer[] layer = transform.parent.gameObject.GetComponentsInChildren<EffectLayer> ();

        foreach (EffectLayer l in layer)
        {
            // Only untoggle those effects that belong in the same y column
            if (l._layerType == _layerType)
                l.SetSelected (false);
        }

        SetSelected (true);
    }

    public void ToggleSelected ()
    {

        if (!_selected)
            Select ();
        else
        {
            SetSelected (false);
            // Deselecting also deactivates the target image.
            _targetImage.SetActive (false);
        }
    }

    public bool IsSelected ()
    {
        return _selected;
    }

    public int GetMaxOpacitySlider ()
    {
        return _maxOpacitySlider;
    }

    public override string ToString ()
    {
        return "_layerType: " + _layerType + " _label: " + _label + " _selected: " + _selected;
    }
}
