using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using Heyzap;

// Attach this script to a Panel object containing an Image as a child (and that Image has a snapshot of the original image)
public class PicSplitter : MonoBehaviour {
	public GameObject progressBar;
	public GameObject disableOverlay;
	public GameObject opacitySlider;

	const int OUTPUT_TILES_ONLY = 1;
	const int OUTPUT_TILES_AND_IMAGE = 2;
	const int OUTPUT_IMAGE_ONLY = 3;

	private const string AD_PUBLISHER_ID = "YOUR_HEYZAP_PUBLISHER_ID";

	private GameObject _gridPanel;
	private GameObject _upgradePanel;
	private GameObject _srcImg;
	private GameObject _tileBackground;
	private Canvas _canvas;

	//The Overlay has the same dimensions as srcImg at all times - it gets scaled, translated, etc... along with the srcImg - so
	//final tiles include overlay information as well by doing this.
	private GameObject _maskImage;
	private GameObject _hueImage;
	private GameObject _overlayImage;

	// Effect layers.
	private EffectLayer _maskLayer = null;
	private EffectLayer _hueLayer = null;
	private EffectLayer _overlayLayer = null;
	private int _activeEffectTab;
	private EffectLayer _activeEffectLayer;
	private List<GameObject> _tilePatternThumbs = new List<GameObject>();
	private List<GameObject> _maskImageThumbs = new List<GameObject>();
	private List<GameObject> _hueImageThumbs = new List<GameObject>();
	private List<GameObject> _overlayImageThumbs = new List<GameObject>();

	private string _currentImagePath = null;

	//Zooming properties
	private float _maxRelativeScale = 3f;
	private float _minRelativeScale = 1f / 3f;
	private float _initialScale;
	private float _aspectRatio;
	private float _picturesSaved;

	// Touch and Pan properties
	private Vector3 _initialPosition;
	private Vector2 _screenSize;

	//Setings initial values, loaded from Preferences on app start
	private int _targetTileSize = 640;
	private int _defaultTargetTileSize;
	private int _originalWidth;
	private int _originalHeight;
	private Color _tileBackgroundColour = Color.white;
	private Color _defaultTileBackgroundColour = Color.white;
	private int _outputMode = OUTPUT_TILES_ONLY;

	// Touch handlers
	private TKPanRecognizer _panRecognizer;
	private TKPinchRecognizer _pinchRecognizer;
	private TKAnyTouchRecognizer _gridPanelTouchRecognizer;

	public TKRect _gridPanelTouchRect {
		get {
			return _gridPanelTouchRecognizer.boundaryFrame.Value;
		}
	}

	private static bool _firstRun = true;

	private bool _panningOrScaling = false;

	private bool _isLite = false;

	void Awake()
	{
		// The Lite build is detected by its package identifier. It forces 320-pixel tiles and
		// tiles-only output, and overwrites the stored prefs so they cannot carry over.
		if (Application.identifier == "com.Tallavex.InstaSplitLite")
		{
			_isLite = true;
			_defaultTargetTileSize = 320;
			_targetTileSize = _defaultTargetTileSize;
			_outputMode = OUTPUT_TILES_ONLY;

			PlayerPrefs.SetInt("targetTileSize", _targetTileSize);
			PlayerPrefs.SetInt("outputMode", _outputMode);
		}
		else
		{
			_defaultTargetTileSize = 640;
			_targetTileSize = PlayerPrefs.GetInt("targetTileSize", _defaultTargetTileSize);
			_outputMode = PlayerPrefs.GetInt("outputMode", OUTPUT_TILES_ONLY);
		}

		_gridPanel = GameObject.Find("Panel");
		_srcImg = GameObject.Find("SrcRawImage");

		_canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
		_tileBackground = GameObject.Find("TileBackground");

		_upgradePanel = GameObject.Find("Upgrade Panel");
		_upgradePanel.SetActive(false);

		_maskImage = GameObject.Find("MaskImage");
		_hueImage = GameObject.Find("HueImage");
		_overlayImage = GameObject.Find("OverlayImage");
		//Initialize the patterns as inactive.
		_maskImage.SetActive(false);
		_hueImage.SetActive(false);
		_overlayImage.SetActive(false);

		SetTileBackgroundColour(new Color(PlayerPrefs.GetFloat("tileBackgroundColourR", 1f), PlayerPrefs.GetFloat("tileBackgroundColourG", 1f), PlayerPrefs.GetFloat("tileBackgroundColourB", 1f)));

		SetupSolidColourBallControls();
		SetupEffectLayersControls();
		SetActiveTilePatternTab();

		if (_isLite)
		{
			HeyzapAds.Start(AD_PUBLISHER_ID, HeyzapAds.FLAG_NO_OPTIONS);
		}
	}

	void SetupSolidColourBallControls()
	{
		// Setup solid colour colour balls
		List<Color32> colours = new List<Color32>(){
			new Color32(0, 0, 0, 255),
			new Color32(255, 255, 255, 255),
			new Color32(53, 74, 94, 255),
			new Color32(45, 63, 80, 255),
			new Color32(25, 181, 254, 255),
			new Color32(60, 153, 217, 255),
			new Color32(0, 0, 255, 255),
			new Color32(31, 58, 147, 255),
			new Color32(48, 129, 183, 255),
			new Color32(0, 255, 0, 255),
			new Color32(54, 173, 99, 255),
			new Color32(48, 187, 156, 255),
			new Color32(40, 159, 133, 255),
			new Color32(30, 130, 76, 255),
			new Color32(227, 76, 66, 255),
			new Color32(189, 57, 48, 255),
			new Color32(227, 125, 47, 255),
			new Color32(255, 0, 0, 255),
			new Color32(208, 84, 22, 255),
			new Color32(241, 155, 41, 255),
			new Color32(240, 194, 45, 255),
			new Color32(250, 250, 0, 255),
			new Color32(153, 92, 180, 255),
			new Color32(140, 72, 171, 255),
			new Color32(191, 85, 236, 255),
			new Color32(190, 144, 212, 255)
		};
		int i = 0;
		foreach (Color32 c in colours)
		{
			GameObject colourBall = (GameObject)Instantiate(Resources.Load("ColourBall"));
			ColourBall colourBallScript = colourBall.GetComponent<ColourBall>();
			colourBallScript.SetColour(c);
			Transform ballsPanel = GameObject.Find("ColourBalls").GetComponent<HorizontalLayoutGroup>().transform;
			colourBall.transform.SetParent(ballsPanel, false);
			colourBall.transform.localScale = Vector3.one;
			colourBall.transform.localPosition = Vector3.zero;
			i++;
		}
	}

	GameObject CreateEffectLayerThumb(int effectLayerType, string effectLayerLabel, bool addProBadge, GameObject targetImage)
	{
		GameObject effectLayerThumb = (GameObject)Instantiate(Resources.Load("EffectLayerThumbnail"));
		EffectLayer effectLayerThumbEffectLayer = effectLayerThumb.GetComponent<EffectLayer>();
		effectLayerThumbEffectLayer.SetupLayer(effectLayerType, effectLayerLabel, targetImage, addProBadge);
		Transform layerThumbsPanel = GameObject.Find("EffectLayerThumbs").GetComponent<HorizontalLayoutGroup>().transform;
		effectLayerThumb.transform.SetParent(layerThumbsPanel, false);
		effectLayerThumb.transform.localScale = Vector3.one;
		effectLayerThumb.transform.localPosition = Vector3.zero;
		//Now enable or disable the badge depending on parameter
		effectLayerThumb.transform.Find("prolabel").GetComponent<Image>().enabled = addProBadge;
		return effectLayerThumb;
	}

	void SetupEffectLayersControls()
	{
		int maskThumbCount = 50;
		int overlayThumbCount = 10;
		int hueThumbCount = 10;
		int freePackThumbSize = 2;
		// Setup Mask thumbs
		for (int i = 1; i < maskThumbCount + 1; i++)
		{
			// In Lite, only the first two thumbs of each kind are free; all later ones get the pro
			// badge.
			bool addProBadge = _isLite ? (i > freePackThumbSize) : false;
			GameObject effectLayerThumb = CreateEffectLayerThumb(EffectLayer.LAYER_TYPE_MASK, "frame" + i, addProBadge, _maskImage);
			_maskImageThumbs.Add(effectLayerThumb);
		}
		// Setup overlay thumbs
		for (int i = 1; i < overlayThumbCount + 1; i++)
		{
			bool addProBadge = _isLite ? (i > freePackThumbSize) : false;
			GameObject effectLayerThumb = CreateEffectLayerThumb(EffectLayer.LAYER_TYPE_OVERLAY, "overlay" + i, addProBadge, _overlayImage);
			_overlayImageThumbs.Add(effectLayerThumb);
			effectLayerThumb.SetActive(false);
		}
		// Setup tile pattern thumbs
		List<TilePattern> tilePatterns = new List<TilePattern>(){
			new TilePattern("grid-0-3x3-padded", "111111111"),
			new TilePattern("grid-1-3x2-padded", "111111000"),
			new TilePattern("grid-2-3x1-padded", "111000000"),
			new TilePattern("grid-3-2x3-padded", "110110110"),
			new TilePattern("grid-4-2x2-padded", "110110000"),
			new TilePattern("grid-5-1x3-padded", "100100100"),
			new TilePattern("grid-6-x-padded", "101010101"),
			new TilePattern("grid-7-plus-padded", "010101010")
		};
		foreach (TilePattern pattern in tilePatterns)
		{
			GameObject effectLayerThumb = (GameObject)Instantiate(Resources.Load("TilePatternThumbnail"));
			Transform layerThumbsPanel = GameObject.Find("EffectLayerThumbs").GetComponent<HorizontalLayoutGroup>().transform;
			effectLayerThumb.transform.SetParent(layerThumbsPanel);
			effectLayerThumb.transform.localScale = Vector3.one;
			effectLayerThumb.transform.localPosition = Vector3.zero;
			Sprite thumbSprite = Resources.Load<Sprite>("thumbs/tile_patterns/" + pattern.spriteName);
			effectLayerThumb.GetComponent<Image>().sprite = thumbSprite;
			// The lambda captures the foreach variable. In C# 5 and later each pass gets its own
			// copy, so each button keeps its own pattern.
			effectLayerThumb.GetComponent<Button>().onClick.AddListener(()=>{
				EnableTilePattern(pattern.tilePattern);
			});
			_tilePatternThumbs.Add(effectLayerThumb);
			effectLayerThumb.SetActive(false);
		}
	}

	public void HideAllEffectThumbs()
	{
		foreach (GameObject thumb in _maskImageThumbs)
		{
			thumb.SetActive(false);
		}
		foreach (GameObject thumb in _hueImageThumbs)
		{
			thumb.SetActive(false);
		}
		foreach (GameObject thumb in _overlayImageThumbs)
		{
			thumb.SetActive(false);
		}
		foreach (GameObject thumb in _tilePatternThumbs)
		{
			thumb.SetActive(false);
		}
	}
	public void SetActiveTilePatternTab()
	{
		// -1 matches no layer type, so the next SetActiveEffectTab call always runs instead of
		// returning early.
		_activeEffectTab = -1;
		HideAllEffectThumbs();
		foreach (GameObject thumb in _tilePatternThumbs)
		{
			thumb.SetActive(true);
		}
		SetEffectOpacityColour(false);
	}

	public void SetEffectOpacityColour(bool enabled)
	{
		GameObject disableOpacityColour = GameObject.Find("DisableEffectOpacityColour");
		//The way this works is a bit odd.  A button is disabled by disabling its image.
		//We enable it to disable the button and vice versa.
		disableOpacityColour.GetComponent<Image>().enabled = !enabled;
	}

	public void SetActiveEffectTab(int i)
	{
		if (i == _activeEffectTab)
		{
			return;
		}

		HideAllEffectThumbs();

		_activeEffectTab = i;

		List<GameObject> thumbsToShow = null;

		switch (_activeEffectTab)
		{
		case EffectLayer.LAYER_TYPE_MASK:
			thumbsToShow = _maskImageThumbs;
			_activeEffectLayer = _maskLayer;
			break;
		case EffectLayer.LAYER_TYPE_HUE:
			thumbsToShow = _hueImageThumbs;
			_activeEffectLayer = _hueLayer;
			break;
		case EffectLayer.LAYER_TYPE_OVERLAY:
			thumbsToShow = _overlayImageThumbs;
			_activeEffectLayer = _overlayLayer;
			break;
		}

		if (thumbsToShow != null)
		{
			foreach (GameObject thumb in thumbsToShow)
			{
				thumb.SetActive(true);
			}
		}
		thumbsToShow = null;
		SetEffectOpacityColour(true);
		UpdateOpacityColourBallUIValues();
	}

	public void SetEffectLayerOpacity()
	{
		if (_activeEffectLayer != null)
		{
			float opacityValue = opacitySlider.GetComponent<Slider>().value;
			_activeEffectLayer.SetOpacity(opacityValue);
		}
	}

	public void SetEffectLayerColour(Color c)
	{
		if (_activeEffectLayer != null)
		{
			//We receive a colour with just RGB set.  Use a existing alpha vales and combine.
			Color startColour = _activeEffectLayer.GetTargetImage().GetComponent<RawImage>().color;
			Color currentColourWithNewRGB = new Color(c.r, c.g, c.b, startColour.a);
			_activeEffectLayer.SetColour(currentColourWithNewRGB);
		}
	}
	public void UpdateOpacityColourBallUIValues()
	{
		if (_activeEffectLayer != null)
		{
			//Opacity slider.  Only allow a certain overlay amount
			float maxValue = _activeEffectLayer.GetMaxOpacitySlider();
			opacitySlider.GetComponent<Slider>().maxValue = maxValue;
			float currentOpacity = _activeEffectLayer.GetOpacity();
			Debug.Log("LAYER OPACITY: "+ currentOpacity);
			Debug.Log("MAX V: "+ maxValue);
			opacitySlider.GetComponent<Slider>().value = currentOpacity;
		}
	}
	public void SetEffectLayer(EffectLayer effectLayer)
	{
		if (effectLayer != null)
		{
			_activeEffectLayer = effectLayer;
			GameObject layerTargetImage = effectLayer.GetTargetImage();
			bool alreadyInitialized = false;
			switch (effectLayer.GetLayerType())
			{
			case EffectLayer.LAYER_TYPE_MASK:
				// A layer seen before already has its texture, so it is only shown again. A new
				// layer loads its preview from the app package.
				if (_maskLayer == effectLayer)
				{
					alreadyInitialized = true;
				}
				_maskLayer = effectLayer;
				break;
			case EffectLayer.LAYER_TYPE_HUE:
				if (_hueLayer == effectLayer)
				{
					alreadyInitialized = true;
				}
				_hueLayer = effectLayer;
				break;
			case EffectLayer.LAYER_TYPE_OVERLAY:
				if (_overlayLayer == effectLayer)
				{
					alreadyInitialized = true;
				}
				_overlayLayer = effectLayer;
				break;
			}
			if (alreadyInitialized)
			{
				layerTargetImage.SetActive(true);
			}
			else
			{
				StartCoroutine (LoadStreamingAsset (effectLayer));
			}
		}
	}

	protected IEnumerator LoadStreamingAsset(EffectLayer effectLayer) 
	{
		//Effect layers are only previews, so they are loaded straight from the streaming assets.
		string filePath = System.IO.Path.Combine( Application.streamingAssetsPath, effectLayer.GetPreviewPath() );
		GameObject targetImage = effectLayer.GetTargetImage();

		string finalPath = "file://" + filePath;
		//Force it
		finalPath = "jar:file://" + Application.dataPath + "!/assets/" + effectLayer.GetPreviewPath();

		//Since this is only loaded every time the image is picked, use WWW (which should work with Android)
		WWW localFile = new WWW(finalPath);
		yield return localFile;

		RawImage rawImage = targetImage.GetComponent<RawImage>();
		rawImage.texture = localFile.texture;

		targetImage.SetActive(true);
		Resources.UnloadUnusedAssets();
	}

	void Start()
	{
		if (_isLite)
		{
			HZVideoAd.Fetch();
			GetBannerAd();
		}
		SetupGridPanel();
		SizeTiles();
		SetupTouchRecognizers();

		//Native delegates. When the native overlay Activity picks an image or cancels out, these are the handlers
		NativeToolkit.OnSetImageDimensions +=  SetOriginalImageDimensions;
		NativeToolkit.OnImagePicked += ImagePicked;

		//Initialize the srcImage with the splash screen's default
		ImagePicked();

		//Show the image picker right away if this is not the first run
		if (!_firstRun)
		{
			Debug.Log("Not the first run, opening image select dialog.");
			DoPickImage();
		}
	}

	void OnDestroy()
	{
		//Remove the delegates
		NativeToolkit.OnSetImageDimensions -= SetOriginalImageDimensions;
		NativeToolkit.OnImagePicked -= ImagePicked;

		//Clean up TouchKit
		TouchKit.removeAllGestureRecognizers();
	}

	void GetBannerAd()
	{
		HZBannerAd.Destroy();
		if (_bannerAdListener == null) {
			_bannerAdListener = new HZBannerAd.AdDisplayListener(OnBannerADResult);
		}
		HZBannerAd.SetDisplayListener (_bannerAdListener);
		HZBannerAd.ShowWithOptions (
			new HZBannerShowOptions {
				Position = HZBannerShowOptions.POSITION_BOTTOM
			}
		);
	}

	public void SetupGridPanel()
	{
		//The Canvas scale factor property will abstract away the difference between screen resolutions and tell us the multiplier required to
		//match the scaled canvas coordinates to the physical screen pixel resolution
		float canvasScale = _canvas.scaleFactor;

		//A word on coordinates
		//Normally position = (relative) postion of an object to parent canvas at intially editing the PF or scene designs.
		//BUT anchoredPosition = absolute position to the parent
		//localPosition / anchoredPosition refers ot the position of the scaled and processed Canvas object - for example we arrange them to be centered and full scree
		//localScale is the scale of the object, so scales > 1 are larger ,< 1 are smaller
		//sizeDelta is the calculated width and height after scaling and anchors and pivots (not actual width and height, which doesn't change) - we can then check this to see how big it is.

		RectTransform gridPanelRect = _gridPanel.GetComponent<RectTransform>();
		float panelWidth = gridPanelRect.rect.size.x * canvasScale;
		float panelHeight = gridPanelRect.rect.size.y * canvasScale;

		RectTransform maskImageRectTransform = _maskImage.GetComponent<RectTransform>();
		RectTransform hueImageRectTransform = _hueImage.GetComponent<RectTransform>();
		RectTransform overlayImageRectTransform = _overlayImage.GetComponent<RectTransform>();

		//Difference between panel and global.  THE OCCLUDERS ARE RELATIVE TO CANVAS.  OCCLUDERS CANT DETECT CANVAS SCALE...
		int diff = Mathf.Abs(Mathf.FloorToInt(panelWidth) - Screen.width);
		if (diff > 2) {
			Debug.Log("Positioning panel!");
			Vector3 panPos = new Vector3 (gridPanelRect.transform.position.x, gridPanelRect.transform.position.y, gridPanelRect.transform.position.z);
			panPos.x += diff / 2;
			gridPanelRect.transform.position = panPos;
			//also shift the MASK and HUE images...
			maskImageRectTransform.transform.position = panPos;
			hueImageRectTransform.transform.position = panPos;
			overlayImageRectTransform.transform.position = panPos;

			GameObject rightPanel = GameObject.Find ("OccludePanelRight");
			RectTransform rightPanelRect = rightPanel.GetComponent<RectTransform> ();
			Vector3 rightPanPos = new Vector3 (rightPanelRect.transform.position.x, rightPanelRect.transform.position.y, rightPanelRect.transform.position.z);
			rightPanPos.x -= diff / 2;
			rightPanelRect.transform.position = rightPanPos;

			GameObject leftPanel = GameObject.Find ("OccludePanelLeft");
			RectTransform leftPanelRect = leftPanel.GetComponent<RectTransform> ();
			Vector3 leftPanPos = new Vector3 (leftPanelRect.transform.position.x, leftPanelRect.transform.position.y, leftPanelRect.transform.position.z);
			leftPanPos.x += diff / 2;
			leftPanelRect.transform.position = leftPanPos;
		}
	}

	void Update()
	{
		//Debug only: Check for some helpful key presses.
		if (Input.GetKeyDown(KeyCode.Z))
		{
			ZoomOut();
		}
		if (Input.GetKeyDown(KeyCode.X))
		{
			ZoomIn();
		}
		if (Input.GetKeyDown(KeyCode.M))
		{
			TestMoveByOneTile();
		}
		if(Input.GetKeyDown(KeyCode.S))
		{
			Save();
		}
	}

	public bool IsTouchInGridPanel(Vector2 touchLocation)
	{
		float canvasScale = _canvas.scaleFactor;
		Vector3 imgPos = _srcImg.transform.position;

		RectTransform gridPanelRect = _gridPanel.GetComponent<RectTransform>();
		float panelWidth = gridPanelRect.rect.size.x * canvasScale;
		float panelHeight = gridPanelRect.rect.size.y * canvasScale;
		float leftBound = gridPanelRect.transform.position.x;
		float upperBound = gridPanelRect.transform.position.y;

		float touchX = touchLocation.x;
		float touchY = touchLocation.y;

		float rightBound = leftBound + panelWidth;
		float lowerBound = upperBound - panelHeight;
		// Only the vertical bounds are checked, so any x inside the panel's height band counts as
		// inside.
		if (touchY > lowerBound  && touchY < upperBound)
		{
			return true;
		}
		return false;
	}

	void SetupTouchRecognizers()
	{
		// Drag recognizer
		TKPanRecognizer panRecognizer = new TKPanRecognizer(0.5f);
		panRecognizer.gestureRecognizedEvent += delegate(TKPanRecognizer r) {
			//Don't translate if a menu is open
			if (disableOverlay.activeInHierarchy || GameObject.Find ("Settings Panel") || GameObject.Find ("Help Panel") || GameObject.Find ("Upgrade Panel") || GameObject.Find ("Permissions Panel"))
			{
				return;
			}
			_panningOrScaling = true;
			if (IsTouchInGridPanel(panRecognizer.touchLocation()))
			{
				//Translate the image by the deltaTranslation touch result
				CheckBoundsAndSetTranslation(panRecognizer.deltaTranslation);
			}
		};
		panRecognizer.gestureCompleteEvent += delegate(TKPanRecognizer r) {
			_panningOrScaling = false;
		};
		TouchKit.addGestureRecognizer(panRecognizer);

		//Pinch recognizer
		TKPinchRecognizer pinchRecognizer = new TKPinchRecognizer();
		pinchRecognizer.gestureRecognizedEvent += delegate(TKPinchRecognizer r) {

			_panningOrScaling = true;

			//Only process pinch if touch in gridPanel
			if (!IsTouchInGridPanel(pinchRecognizer.touchLocation()))
			{
				return;
			}

			// The TouchKit deltaScale is added to localScale, not multiplied, so the ratio is
			// worked out first. It is needed for the bound test and the centring offset.
			Vector3 startScale = new Vector3(_srcImg.transform.localScale.x, _srcImg.transform.localScale.y, _srcImg.transform.localScale.z);
			Vector3 scaleDiff = Vector3.one * pinchRecognizer.deltaScale;
			Vector3 newScale = new Vector3(startScale.x + scaleDiff.x, startScale.y + scaleDiff.y, startScale.z + scaleDiff.z);
			//Pinch zoom by scaling by the same amount in both dimensions, and get the ratio (=deltaScale)
			float deltaScale = newScale.x / startScale.x;
			//Test if new scale is within bounds
			float currentScale = _srcImg.transform.localScale.x;
			float newRelativeScale = currentScale * deltaScale / _initialScale;
			// Pinch limits are relative to the fit-to-panel scale, from a third up to three times.
			// A step landing exactly on a bound is also refused.
			if (newRelativeScale <= _minRelativeScale || newRelativeScale >= _maxRelativeScale)
			{
				return;
			}

			//Prepare translate delta before scaling
			Vector2 translateOffset = GetTranslateOffsetForCentreScale(deltaScale);

			//Scale the image by scaling the localScale vector
			_srcImg.transform.localScale += Vector3.one * pinchRecognizer.deltaScale;
			//Re-center after zoom before we've checked bounds
			Vector3 newPos = _srcImg.transform.position;
			newPos.x += translateOffset.x;
			// Y is subtracted because the offset is old size minus new size, which is negative
			// when zooming in. The image moves up so the growth splits evenly above and below.
			newPos.y -= translateOffset.y;
			_srcImg.transform.position = newPos;
		};
		pinchRecognizer.gestureCompleteEvent += delegate(TKPinchRecognizer r) {
			_panningOrScaling = false;
		};
		TouchKit.addGestureRecognizer(pinchRecognizer);
	}

	public bool IsPanningOrScaling()
	{
		return _panningOrScaling;
	}

	public void CheckBoundsAndSetTranslation(Vector3 deltaTranslation)
	{
		float canvasScale = _canvas.scaleFactor;
		Vector3 imgPos = _srcImg.transform.position;

		RectTransform gridPanelRect = _gridPanel.GetComponent<RectTransform>();
		float panelWidth = gridPanelRect.rect.size.x * canvasScale;
		float panelHeight = gridPanelRect.rect.size.y * canvasScale;
		float leftBound = gridPanelRect.transform.position.x;
		float upperBound = gridPanelRect.transform.position.y;

		float rightBound = leftBound + panelWidth;
		float lowerBound = upperBound - panelHeight;
		// Panning keeps the image at least half a tile (a sixth of the panel) inside the panel on
		// every side. The image width is taken from the panel width times the scale relative to
		// the initial one.
		float boundPadding = panelWidth / 3f;
		//Trying to secure a 3rd of the tile visible:
		float pad = boundPadding / 2;
		RectTransform imageRect = _srcImg.GetComponent<RectTransform>();
		//Might be better to remove scaleFactor here - probably not necessary with world position
		float imageScreenWidth = gridPanelRect.rect.size.x * canvasScale;
		//Another way of scaleing (currently width only)
		float imageScreenWidthScaled = imageScreenWidth / _initialScale * _srcImg.transform.localScale.x;
		float imageScreenHeightScaled = imageScreenWidthScaled / _aspectRatio;

		Vector3 newPosition = new Vector3(_srcImg.transform.position.x, _srcImg.transform.position.y, _srcImg.transform.position.z);
		newPosition += deltaTranslation;
		//Illegal way of testing abs positions
		Vector3 panOffsetFromInitialPosition = GetTranslationFromInitialPosition();
		panOffsetFromInitialPosition += deltaTranslation;
		//Test if position would go too far from the Grid Panel
		if (newPosition.x > rightBound - pad)
		{
			newPosition.x = rightBound - pad;
		}
		if (newPosition.x + imageScreenWidthScaled < leftBound + pad)
		{
			newPosition.x = leftBound + pad - imageScreenWidthScaled;
		}
		if (newPosition.y < lowerBound + pad)
		{
			newPosition.y = lowerBound + pad;
		}
		if (newPosition.y + pad > upperBound + imageScreenHeightScaled)
		{
			newPosition.y = upperBound - pad + imageScreenHeightScaled;
		}
		_srcImg.transform.position = newPosition;
	}

	public Vector3 GetTranslationFromInitialPosition()
	{
		Vector3 ip = _srcImg.transform.position;
		//Illegal way of testing abs positions
		ip -= _initialPosition;
		return ip;
	}

	public void SetOriginalImageDimensions(int width, int height)
	{
		Debug.Log ("*** SETTING ORIGINAL DIMENSIONS: "+ width + " x "+ height);
		_originalWidth = width;
		_originalHeight = height;
	}

	//Buttons

	public void PickImage() {

		// The static flag survives the scene reload, so Start opens the picker right away after
		// reloading.
		_firstRun = false;

		// Handlers are removed before the reload so the destroyed instance is not called.
		// OnDestroy removes them again, which does no harm.
		NativeToolkit.OnSetImageDimensions -= SetOriginalImageDimensions;
		NativeToolkit.OnImagePicked -= ImagePicked;

		//Clean up TouchKit
		TouchKit.removeAllGestureRecognizers();

		//Reload the scene here and automatically open the image picker
		SceneManager.LoadScene ("Main");
	}

	void DoPickImage()
	{
		//Disable any other buttons so the user won't pick multiple images
		disableOverlay.SetActive (true);
		//Hey - it takes a while for the UIImagePickerController to load... so make the load more clear to the user...

		progressBar.GetComponent<RadialProgressBar> ().SetLoadingMode (true);
		progressBar.gameObject.SetActive (true);

		NativeToolkit.PickImage();
	}

	IEnumerator ShowLoadingMessage()
	{
		yield return new WaitForSeconds (0.5f);
	}

	void ImagePicked(Texture2D srcImgTexture = null, string path = null)
	{
		_currentImagePath = path;
		Debug.Log ("**** DEBUG: Currently loaded image in ImagePicked: "+ path);
		if (path != null || Application.isEditor)
		{
			GameObject exportButton = GameObject.Find ("Export");
			exportButton.GetComponent<Button> ().interactable = true;
		}
		//Enable the disableOverlay again...
		disableOverlay.SetActive (false);
		progressBar.gameObject.SetActive (false);

		//In case of scale changes, reset them. We will reset the srcImg into the proper place
		_srcImg.transform.localScale = Vector3.one;
		//Reset srcImg - with the _initialPosition being the initial grid panel position (and assuming the width fits the screen)
		//Just set to zero since they are both relative to pivot...
		_srcImg.transform.position = Vector3.zero;

		// A null texture means a start-up call with no picked file. The splash texture already on
		// the RawImage is reused and export stays disabled.
		if (srcImgTexture == null)
		{
			srcImgTexture = (Texture2D)_srcImg.GetComponent<RawImage>().texture;
			GameObject exportButton = GameObject.Find ("Export");
			exportButton.GetComponent<Button> ().interactable = false;
		}
		// The aspect ratio drives the image height and every later size. A zero-height texture
		// would make it infinite.
		_aspectRatio = (float)srcImgTexture.width / srcImgTexture.height;
		int width = srcImgTexture.width;
		int height = srcImgTexture.height;
		Debug.Log("**** DEBUG: Image texture width in ImagePicked: "+ width);
		Debug.Log("**** DEBUG: Image texture height in ImagePicked: "+ height);
		if (_targetTileSize > 0)
		{
			width = _targetTileSize * 3;
			height = Mathf.FloorToInt(width / _aspectRatio);
		}
		//The srcImg is the first child of the panel.  Set the image on our texContainerImg's RawImage now
		_srcImg.GetComponent<RawImage> ().texture = srcImgTexture;

		//Position the image into the middle of the screen.
		_srcImg.transform.position = new Vector3(_gridPanel.transform.position.x, _gridPanel.transform.position.y, _gridPanel.transform.position.z);

		//Resize the image so its width is equal to the width of the screen (keeping aspect ratio)
		RectTransform imageRect = _srcImg.GetComponent<RectTransform>();
		// The rect height is set from the current width over the aspect ratio. The scale then makes
		// the width match the panel.
		int newImageElementHeight = Mathf.FloorToInt(imageRect.rect.size.x / _aspectRatio);
		imageRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newImageElementHeight);
		//Final scale the image...
		RectTransform gridPanelRect = _gridPanel.GetComponent<RectTransform>();
		float scaleToBoundsRatio = gridPanelRect.rect.size.x / imageRect.rect.size.x;
		_srcImg.transform.localScale *= scaleToBoundsRatio;


		//Store the initial scale factor for zooming
		_initialScale = _srcImg.transform.localScale.x;
		_initialPosition = _srcImg.transform.position;
		_maskImage.transform.position = _srcImg.transform.position;
		_hueImage.transform.position = _srcImg.transform.position;
		_overlayImage.transform.position = _srcImg.transform.position;
		_maskImage.transform.localScale = _srcImg.transform.localScale;
		_hueImage.transform.localScale = _srcImg.transform.localScale;
		_overlayImage.transform.localScale = _srcImg.transform.localScale;
		//DEBUG
		Debug.Log ("_initialScale: "+_initialScale);
		Debug.Log ("_initialPosition: "+_initialPosition);

		GarbageCollect();

		EnableAllTiles();
	}

	void ZoomIn()
	{
		//Max scale
		float deltaRelativeScale = (1000f/900f);
		float currentScale = _srcImg.transform.localScale.x;
		//Find the prospective new scale as a relative of the zoomed-to-fill scale:
		float newRelativeScale = currentScale * deltaRelativeScale / _initialScale;

		if (newRelativeScale >= _maxRelativeScale)
		{
			return;
		}

		//Calc translate deltas before scaling in order for getting the image into position
		Vector2 translateOffset = GetTranslateOffsetForCentreScale(deltaRelativeScale);

		//Scale the image
		_srcImg.transform.localScale *= deltaRelativeScale;
		//Re-center after zoom before we've checked bounds
		Vector3 newPos = _srcImg.transform.position;
		newPos.x += translateOffset.x;
		newPos.y -= translateOffset.y;
		_srcImg.transform.position = newPos;
		//Calc final relative scale vs initial scale
		float finalScale = _srcImg.transform.localScale.x / _initialScale;
		Debug.Log("Zoom in New localScale: "+ _srcImg.transform.localScale);
		Debug.Log("Zoom in New relativeScale: "+ finalScale);
	}

	void ZoomOut()
	{
		//Min scale
		float deltaRelativeScale = 0.9f;
		float currentScale = _srcImg.transform.localScale.x;
		//Find the prospective new scale as a relative of the zoomed-to-fill scale:
		float newRelativeScale = currentScale * deltaRelativeScale / _initialScale;
		if (newRelativeScale <= _minRelativeScale)
		{
			return;
		}

		//Calc translate deltas before scaling in order for getting the iamge into position
		Vector2 translateOffset = GetTranslateOffsetForCentreScale(deltaRelativeScale);

		//Scale the image
		_srcImg.transform.localScale *= deltaRelativeScale;
		//Re-center after the zoom
		Vector3 newPos = _srcImg.transform.position;
		newPos.x += translateOffset.x;
		newPos.y -= translateOffset.y;
		_srcImg.transform.position = newPos;
		float finalScale = _srcImg.transform.localScale.x / _initialScale;
		Debug.Log("Zoom out New localScale: "+ _srcImg.transform.localScale);
		Debug.Log("Zoom out New relativeScale: "+ finalScale);
	}

	Vector2 GetTranslateOffsetForCentreScale(float scaleMultiplier)
	{
		RectTransform gridPanelRect = _gridPanel.GetComponent<RectTransform>();
		// Half the change in on-screen size, using width only and the aspect ratio for height.
		// Example: an image 900 wide scaled by 1.111 grows to 1000, giving an offset of -50.
		RectTransform imageRect = _srcImg.GetComponent<RectTransform>();
		float canvasScale = _canvas.scaleFactor;
		float panelWidth = gridPanelRect.rect.size.x * canvasScale;
		//Another way of scaleing (currently width only)
		float imageScreenWidthScaled = panelWidth / _initialScale * _srcImg.transform.localScale.x;
		float imageScreenHeightScaled = imageScreenWidthScaled / _aspectRatio;
		//Just use a multiplier to keep the same result:
		float newImageScreenWidthScaled = imageScreenWidthScaled * scaleMultiplier;
		float newImageScreenHeightScaled = imageScreenHeightScaled * scaleMultiplier;

		//The reason the center mechanism is that the final image center should be halfway between the extra width of the image after
		//discounting the original width scaled in the middle.
		float deltaRelativeXTranslation = ((imageScreenWidthScaled - newImageScreenWidthScaled) / 2f);
		float deltaRelativeYTranslation = ((imageScreenHeightScaled - newImageScreenHeightScaled) / 2f);
		return new Vector2(deltaRelativeXTranslation, deltaRelativeYTranslation);
	}
	void SizeTiles()
	{
		//GridLayout requires specific cell size - contains three squares.
		float targetWidth = _canvas.GetComponent<CanvasScaler>().referenceResolution.x;
		Vector2 newSize = new Vector2(targetWidth / 3f, targetWidth / 3f);
		_gridPanel.GetComponent<GridLayoutGroup>().cellSize = newSize;
	}

	void TestMoveByOneTile()
	{
		float canvasScale = _canvas.scaleFactor;
		Vector3 imgPos = _srcImg.transform.position;
		//Each tile is the width of the panel(=srcimg image width) divided by 3
		RectTransform panelGridRect = _gridPanel.GetComponent<RectTransform>();
		Vector2 newSize = panelGridRect.rect.size / 3f;
		float oneTileWorldDistance = newSize.x * canvasScale;
		Debug.Log ("oneTileWorldDistance: "+ oneTileWorldDistance);
		imgPos.x += oneTileWorldDistance;
		_srcImg.transform.position = imgPos;
	}

	public void TestToggleTileBackgroundColour()
	{
		Color newC = (_tileBackgroundColour == Color.white) ? Color.yellow : Color.white;
		SetTileBackgroundColour(newC);
	}

	public void SetTileBackgroundColour(Color c)
	{
		_tileBackgroundColour = c;
		_tileBackground.GetComponent<Image>().color = c;
		PlayerPrefs.SetFloat("tileBackgroundColourR", c.r);
		PlayerPrefs.SetFloat("tileBackgroundColourG", c.g);
		PlayerPrefs.SetFloat("tileBackgroundColourB", c.b);

	}

	//This method is for the settings buttons
	public void SetTileBackgroundColorToThisButtonColor()
	{
		SetTileBackgroundColour(EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color);
		SelectBackgroundColorCheckedParent(EventSystem.current.currentSelectedGameObject.transform);
	}

	public void SetTargetTileSize(int size)
	{
		if (_isLite)
		{
			// In Lite, any size other than 320 opens the upgrade panel and nothing is stored.
			if (size != 320)
			{
				GameObject settingsPanel = GameObject.Find("Settings Panel");
				if (settingsPanel)
				{
					HidePanel(settingsPanel); // Closing the previous settings panel...
				}
				ShowPanel(_upgradePanel);
			}
			return;
		}

		_targetTileSize = size;
		SelectTargetTileSizeCheckedParent(size);
		PlayerPrefs.SetInt("targetTileSize", size);
	}

	public void SetOutputMode(int mode)
	{
		if (_isLite)
		{
			if (mode != OUTPUT_TILES_ONLY)
			{
				GameObject settingsPanel = GameObject.Find("Settings Panel");
				if (settingsPanel)
				{
					HidePanel(settingsPanel); // Closing the previous settings panel...
				}
				ShowPanel(_upgradePanel);
			}
			return;
		}

		_outputMode = mode;
		SelectOutputModeCheckedParent();
		PlayerPrefs.SetInt("outputMode", mode);
		Debug.Log ("OUTPUT MODE SET: " + _outputMode);
	}

	public void ShowPanel(GameObject panel)
	{
		panel.SetActive(true);
		disableOverlay.SetActive(true);
		if (panel.name == "Settings Panel")
		{
			// Add pro badges if applicable...
			if (_isLite)
			{
				GameObject.Find("TileSize640").transform.Find("ProLabel").gameObject.SetActive(true);
				GameObject.Find("TileSizeMax").transform.Find("ProLabel").gameObject.SetActive(true);
				GameObject.Find("OutputTilesAndImage").transform.Find("ProLabel").gameObject.SetActive(true);
				GameObject.Find("OutputImageOnly").transform.Find("ProLabel").gameObject.SetActive(true);
			}

			Image[] colourImages = GameObject.Find("BackgroundColors").transform.GetComponentsInChildren<Image>();
			foreach (Image c in colourImages)
			{
				//Search for our colour and make preview image active.
				if (c.color == _tileBackgroundColour)
				{
					SelectBackgroundColorCheckedParent(c.transform);
				}
			}
			SelectTargetTileSizeCheckedParent(_targetTileSize);
			SelectOutputModeCheckedParent();
		}
		//Hack to say pro features are downloaded since the view is recycled
		if (panel.name == "Help Panel" && !_isLite)
		{
			GameObject.Find("GetProTitle").GetComponent<Text>().text = "Thank You";
			GameObject.Find("GetProText").GetComponent<Text>().text = "Thanks for purchasing Pic Splitter PRO.  We appreciate your support.  Let us know if you'd like to see any other features in future releases!";
			// Find sees only active objects, and the first visit hides the button.
			GameObject getProButton = GameObject.Find("GetProButton");
			if (getProButton)
			{
				getProButton.SetActive(false);
			}
		}
	}

	void SelectBackgroundColorCheckedParent(Transform transform)
	{
		GameObject bgCheckedParentObj = GameObject.Find("BackgroundColorChecked");
		bgCheckedParentObj.transform.SetParent(transform);
		bgCheckedParentObj.transform.localPosition = new Vector3(50f, -50f, 0f);
	}
	public void SelectTargetTileSizeCheckedParent(int targetTileSize)
	{
		GameObject checkObj = GameObject.Find("TileTargetSizeChecked");
		switch (targetTileSize)
		{
		case 320:
		case 640:
			checkObj.transform.SetParent(GameObject.Find("TileSize"+targetTileSize).transform);
			break;
		// Both -1 and 900 mark the max option. Other sizes leave the check mark where it was.
		case -1:
		case 900:
			checkObj.transform.SetParent(GameObject.Find("TileSizeMax").transform);
			break;
		}
		checkObj.transform.localPosition = new Vector3(90f, 30f, 0f);
	}
	public void SelectOutputModeCheckedParent()
	{
		GameObject checkObj = GameObject.Find("OutputModeChecked");
		switch (_outputMode)
		{
		case OUTPUT_TILES_ONLY:
			checkObj.transform.SetParent(GameObject.Find("OutputTilesOnly").transform);
			break;
		case OUTPUT_IMAGE_ONLY:
			checkObj.transform.SetParent(GameObject.Find("OutputImageOnly").transform);
			break;
		case OUTPUT_TILES_AND_IMAGE:
			checkObj.transform.SetParent(GameObject.Find("OutputTilesAndImage").transform);
			break;
		}
		checkObj.transform.localPosition = new Vector3(90f, 30f, 0f);
	}

	public void HidePanel(GameObject panel)
	{
		panel.SetActive(false);
		disableOverlay.SetActive(false);
	}

	public void DownloadPro()
	{
		Application.OpenURL("market://details?id=com.Tallavex.InstaSplit");
	}

	public void Save()
	{

		Debug.Log ("START SAVE!");

		//Check permissions first.
		if (NativeToolkit.IsGalleryAccessible() == 0) {
			Debug.Log ("### ERROR: NOT ALLOWED TO SAVE TO GALLERY!");
			//On Android 23, this will lead to unable to save, and user is not
			//notified. So we check for it here and show them
			GameObject permissionsPanel = _canvas.transform.Find ("Permissions Panel").gameObject;
			if (permissionsPanel)
			{
				ShowPanel(permissionsPanel);
			}
			return;
		}
		//Check if any tiles were selected for saving...
		if (!IsAtLeastOneTileSelected()) {
			Debug.Log ("Nothing selected to save!");
			return;
		}

		//Check the selected effect + its pro status.  On Lite version, user will only save free tiles
		if (_isLite)
		{
			if (_maskLayer != null && _maskLayer.IsSelected() && _maskLayer.IsProRequired())
			{
				DismissSaveComplete();
				ShowPanel(_upgradePanel);
				return;
			}
			if (_overlayLayer != null && _overlayLayer.IsSelected() && _overlayLayer.IsProRequired())
			{
				DismissSaveComplete();
				ShowPanel(_upgradePanel);
				return;
			}
		}

		// Counts saves for the ad rule below. It is reset to zero once an ad is shown, so an ad
		// comes on every second save.
		_picturesSaved++;

		//Show the loading screen
		disableOverlay.SetActive(true);
		progressBar.GetComponent<RadialProgressBar> ().SetLoadingMode (false);
		progressBar.GetComponent<RadialProgressBar>().SetProgress(0f);
		progressBar.gameObject.SetActive(true);

		// The save is started before any ad is shown. The video ad pauses the player, so the
		// coroutine resumes after it.
		StartCoroutine(SaveSelectedTilesNative());

		//Heyzap advertisement:
		//Show it if it is from the Lite package, and if it is the 2nd save / time
		if (_isLite && _picturesSaved >= 2)
		{
			if (HZVideoAd.IsAvailable())
			{
				//Show will automatically pause the unity player
				HZVideoAd.Show ();
				HZVideoAd.Fetch();
			}
			else
			{
				HZInterstitialAd.Show ();
			}
			_picturesSaved = 0;
		}
	}

	public void OnSaveComplete()
	{
		// StopAllCoroutines also ends SaveSelectedTilesNative and SaveTilesSequence, which called
		// this as their last step, and any LoadStreamingAsset still running on this object.
		StopAllCoroutines();
		GarbageCollect();
		DismissSaveComplete();

		Debug.Log ("SAVE COMPLETE!");
	}

	public void UpdateProgress(float complete)
	{
		progressBar.GetComponent<RadialProgressBar>().SetProgress(complete);
	}

	public void DismissSaveComplete()
	{
		//Hide the loading screen
		disableOverlay.SetActive(false);
		progressBar.gameObject.SetActive(false);
		progressBar.transform.Find("ButtonOK").gameObject.SetActive(false);
	}

	public bool IsAtLeastOneTileSelected()
	{
		for (int i = 1; i < 10; i++)
		{
			string tileName = "tile"+i.ToString();
			GameObject targetTile = GameObject.Find(tileName);
			if (targetTile.GetComponent<Tile>().IsSelected())
			{
				return true;
			}
		}
		return false;
	}

	public void EnableAllTiles()
	{
		for (int i = 1; i < 10; i++)
		{
			EnableTile (i);
		}
	}

	public void EnableTile(int i)
	{
		string tileName = "tile"+i.ToString();
		GameObject targetTile = GameObject.Find(tileName);
		targetTile.GetComponent<Tile>().SetSelected(true);
	}

	public void DisableTile(int i)
	{
		string tileName = "tile"+i.ToString();
		GameObject targetTile = GameObject.Find(tileName);
		targetTile.GetComponent<Tile>().SetSelected(false);
	}

	/// <summary>
	/// The pattern string must be at least nine characters of 1s and 0s, one per tile in row-major
	/// order. A shorter string throws from Substring.
	/// </summary>
	public void EnableTilePattern(string pattern)
	{
		for (int i = 1; i <= 9; i++)
		{
			string isEnabled = pattern.Substring(i-1, 1);
			if (isEnabled == "1")
			{
				EnableTile (i);
			}
			else
			{
				DisableTile (i);
			}
		}
	}

	//We're doing some memory-intensive work, with loading many images
	//and generating textures.  It doesn't always garbage collect quickly enough
	void GarbageCollect()
	{
		Resources.UnloadUnusedAssets();
	}

	//Native save pipeline
	IEnumerator SaveSelectedTilesNative()
	{
		//A bit of buffer here helps the app initialize if SAVE button is clicked immediately
		yield return new WaitForSeconds(0.5f);

		//The canvas scale property will abstract away the difference between screen resolutions and tell us the multiplier required to
		//match the scaled canvas coordinates to the physical screen pixel resolution
		float canvasScale = _canvas.scaleFactor;

		// Crop origin for the native crop: the image's offset from the panel is turned into
		// canvas-scaled units, then into preview-texture pixels, then into original-file pixels.
		// Dividing by canvasScale undoes the multiply done just above, so x and y end up in file
		// pixels.
		Transform panelTransform = _gridPanel.transform;
		//This is the image's center point returned as world coordinates (not relative to the center of the panel/grid)
		RectTransform panelRect = _gridPanel.GetComponent<RectTransform>();
		//1 Get the image object's relative center point position offset from the panel
		Vector3 imageRelPos = panelTransform.InverseTransformPoint(_srcImg.transform.position);
		//Convert from local point into global point scale
		imageRelPos *= canvasScale;
		Debug.Log ("Image translate position to panel: "+ imageRelPos);

		//2 Find the rough scale ratio vs initial scale
		float relativeScale = _srcImg.transform.localScale.x / _initialScale;
		Debug.Log ("Image relative scale vs at start: "+ relativeScale);

		//3 Get our scale screen ratios for panel->image-native and panel->image-global
		RawImage srcImgRawImg = _srcImg.GetComponent<RawImage> ();
		Texture2D srcImgTexture = (Texture2D)srcImgRawImg.texture;
		//Since the screen is measured in world coordinates, a 1:1 here = native image coordinates
		float previewImageScreenScale = (float)srcImgTexture.width / panelRect.rect.width;

		//Final iamge after all scaling has been dealth with
		//Since resolutions can be different for generated sizes, have the target tile size
		//represent the size of the tile
		int tilePixels = _targetTileSize;	//Each of the 3 (x,y) tile sizes, unless option = KEEP_ORIGINAL, then use that instead

		//Use srcImgTexture to get the apparent width of the image - texture is a native file that is the same for Android and iOS
		int finalImageWidth;
		int finalImageHeight;
		//Adjust final image/tile size for target
		if (_targetTileSize > 0)
		{
			finalImageWidth = _targetTileSize * 3;
			finalImageHeight = Mathf.FloorToInt(finalImageWidth / _aspectRatio);
			tilePixels = _targetTileSize;
		}
		else
		{
			//Keep the image at its full size = 3 times the tile width = final width
			//_originalWidth & Height are set when the image is picked by the native plugin, and sent via OnSetImageDimensions
			finalImageWidth = _originalWidth;
			finalImageHeight = _originalHeight;
			// With the original size kept, each tile is a third of the file width, rounded down.
			// For example, 4000 wide gives 1333, and the last pixel column is dropped.
			tilePixels = Mathf.FloorToInt(finalImageWidth / 3f);
		}

		//Get the image's apparent scale once it's been distorted with the relativeScale
		int scaledImageWidth = Mathf.FloorToInt(finalImageWidth * relativeScale);
		int scaledImageHeight = Mathf.FloorToInt(finalImageHeight * relativeScale);
		//Get a scaling ratio between our preivew and native SKALED images => When saving natively we just get pixels from image file, so we need to get the right factor to do so
		float previewScale = (float)_originalWidth / srcImgTexture.width;
		Debug.Log ("*** srcImgTexture: "+ srcImgTexture.width +" x "+ srcImgTexture.height);
		Debug.Log ("*** Apparent texture final size: " + scaledImageWidth + " x " + scaledImageHeight + " @relativeScale: " + relativeScale +" @previewScale: "+ previewScale);
		// The sign is flipped because an image pushed right or up of the panel means the crop
		// starts left or below the file's origin. Example: imageRelPos.x = -100 with canvasScale
		// 2, previewImageScreenScale 1.5 and previewScale 2 gives x = 100 * 1.5 / 2 * 2 = 150.
		int x = Mathf.FloorToInt( (0f - imageRelPos.x) * previewImageScreenScale / canvasScale * previewScale);
		int y = Mathf.FloorToInt( (0f - imageRelPos.y) * previewImageScreenScale / canvasScale * previewScale);
		//Just supply the final tile size (aka tilePixels)
		int w = tilePixels;
		int h = tilePixels;

		float r1 = _tileBackgroundColour.r;
		float g1 = _tileBackgroundColour.g;
		float b1 = _tileBackgroundColour.b;
		float a1 = _tileBackgroundColour.a;


		//Native Load the original image into memory as a working area.
		Debug.Log ("*** Sent to Native LoadTileImageRectOfInterest: x: " + x +" y: "+ y +" tilePixels: "+ tilePixels + " relativeScale: "+ relativeScale);
		// Order matters: the working image is loaded first, then mask and overlay are applied,
		// then the background. Each native call works on the image already prepared.
		NativeToolkit.LoadTileImageRectOfInterest(_currentImagePath, x, y, tilePixels, relativeScale);

		//Overlays are scaled the same as the Image, since both contain the full grid image.
		//Load and apply the overlays that are enabled
		if (_maskLayer != null && _maskLayer.IsSelected()) {
			string maskFilePath = System.IO.Path.Combine( Application.streamingAssetsPath, _maskLayer.GetPreviewPath() );
			// The native side receives the relative preview path, not the combined
			// streaming-assets path built on the line above.
			maskFilePath = _maskLayer.GetPreviewPath();
			Color c = _maskLayer.GetColour();
			NativeToolkit.ApplyOverlay(maskFilePath, c.r, c.g, c.b, c.a);

		}
		if (_overlayLayer != null && _overlayLayer.IsSelected()) {
			string overlayFilePath = System.IO.Path.Combine( Application.streamingAssetsPath, _overlayLayer.GetPreviewPath() );
			overlayFilePath = _overlayLayer.GetPreviewPath();
			Color c = _overlayLayer.GetColour();
			NativeToolkit.ApplyOverlay(overlayFilePath, c.r, c.g, c.b, c.a);

		}

		//Now the background colour layer
		NativeToolkit.ApplyBackground(r1, g1, b1, a1);

		if (_outputMode == OUTPUT_IMAGE_ONLY)
		{
			UpdateProgress(0.5f);
			yield return new WaitForSeconds(1f);
			NativeToolkit.SaveFinalImage();
			UpdateProgress(1f);
			yield return new WaitForSeconds(1f);
			OnSaveComplete();
		}
		else if ((_outputMode == OUTPUT_TILES_ONLY) || _outputMode == OUTPUT_TILES_AND_IMAGE)
		{
			//Tile names on PF:
			int tileNum = 1;
			List<IEnumerator> scriptsList = null;
			int size1D = 3;

			scriptsList = new List<IEnumerator>(); //This is a list of save function enumerators to pass to the sequencer

			for (int row = 0; row < size1D; row++)
			{
				// Inside this loop x and y are reused as tile offsets within the prepared working
				// image; they no longer hold the crop origin sent to LoadTileImageRectOfInterest.
				y = row * tilePixels;
				for (int col = 0; col < size1D; col++)
				{
					x = col * tilePixels;

					// Tiles are named tile1 to tile9 in row-major order, top-left first. This
					// numbering must match the loop order, and a missing tile object would throw
					// here.
					string tileName = "tile"+tileNum.ToString();
					bool tileSelected = GameObject.Find(tileName).GetComponent<Tile>().IsSelected();

					if (tileSelected)
					{
						Debug.Log ("Pass to Native Job: Tile: "+ tileNum +" x: "+ x +" y: "+ y +" tilePixels: "+ tilePixels);
						scriptsList.Add(SaveTileCoroutine(x, y, tilePixels));
					}

					tileNum++;
				}
			}
			// Only selected tiles are queued. Save has already returned when no tile is selected,
			// so this list is never empty in that path.
			StartCoroutine(SaveTilesSequence(scriptsList));
		} else {
			Debug.Log ("## ERROR: ILLEGAL _outputMode used when saving in SaveSelectedTilesNative.");
		}

	}

	IEnumerator SaveTilesSequence(List<IEnumerator> sequence)
	{
		int sequenceLength = sequence.Count;
		//When the final image is saved too, the progress counts one extra step, so:
		int percentLength = sequenceLength;

		if (_outputMode == OUTPUT_TILES_AND_IMAGE)
		{
			percentLength++;
		}
		//Final image saving takes a long time, so set both progress prompt pauses to 1.5s.  It's not ideal but it gives the user a chance to see progress
		for (int i = 0; i < sequenceLength; i++)
		{
			IEnumerator item = sequence[i];
			// Each save coroutine is stepped by hand, so the tiles run strictly one after another
			// rather than together.
			while(item.MoveNext())
			{
				yield return item.Current;
				UpdateProgress((i+1)/(float)percentLength);
			}
		}

		if (_outputMode == OUTPUT_TILES_AND_IMAGE)
		{
			//Longer pause to let people see the tiles getting saved...
			yield return new WaitForSeconds(1.5f);
			NativeToolkit.SaveFinalImage();
			UpdateProgress(1f);
			yield return new WaitForSeconds(1.5f);
		}

		GarbageCollect();
		OnSaveComplete();
	}

	IEnumerator SaveTileCoroutine(int x, int y, int tilePixels)
	{

		//Buffer to get saving and file naming to work
		yield return new WaitForSeconds(0.15f);

		NativeToolkit.SaveTileImage(x, y, tilePixels);

		//Wait a significant time for image to write and move to the next one - also debug to see progress
		//Also this waiting time gives us the time for the loading spinner!
		yield return new WaitForSeconds(0.25f);
		Debug.Log ("Saved a tile!");
	}


	Texture2D CloneTexture(Texture2D texture)
	{
		Color[] pix = texture.GetPixels(0, 0, texture.width, texture.height, 0);
		Texture2D destTex = new Texture2D(texture.width, texture.height);
		destTex.SetPixels(pix);
		destTex.Apply();

		return destTex;
	}

	private static HZBannerAd.AdDisplayListener _bannerAdListener;
	private static void OnBannerADResult(string adState, string adTag)
	{
		if (adState.Equals("loaded"))
		{
			Rect bannerDimensions = new Rect();
			HZBannerAd.GetCurrentBannerDimensions(ref bannerDimensions);
			GameObject scrollView = GameObject.Find("Main Scroll View");
			float bannerHeight;
			// A banner height under five is taken as not yet measured, and a fixed height of 200
			// is used instead.
			if (bannerDimensions.height < 5) {
				bannerHeight = 200; //320x50 probably;
			} else {
				bannerHeight = bannerDimensions.height;
			}
			scrollView.transform.position = new Vector3(scrollView.transform.position.x, bannerHeight, scrollView.transform.position.z);
		}
		if (adState.Equals("error"))
		{
		}
		if (adState.Equals("click"))
		{
		}
	}
}
