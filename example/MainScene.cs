/*
 * Builds the Main scene's object tree and three prefabs in code, and registers the builders with
 * the engine host and Resources so that loading "Main", or a prefab by name, runs the matching
 * builder. Make is the single constructor: it parents a new object without keeping its world
 * position, sets its local position and rect size, and adds the components in the order given.
 * MakeButton adds an Image and a Button and hooks up a click handler. Build makes the camera and
 * its PicSplitter first, so most of the scene's button handlers can call into that PicSplitter,
 * and it sets three of its fields at the end.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Main scene as its scene file would hold it, and the three prefabs, built in code. Positions
/// are in canvas units, y upwards; each object's pivot is its top-left corner. The screen is 1200 x
/// 1920 and the canvas scale 1.5, so the 720-wide grid panel is 1080 pixels wide.
/// </summary>
public static class MainScene
{
	/// <summary>
	/// The canvas is the screen divided by the scale: 1200 / 1.5 = 800 and 1920 / 1.5 = 1280 canvas
	/// units.
	/// </summary>
	public const int SCREEN_WIDTH = 1200, SCREEN_HEIGHT = 1920;
	/// <summary>
	/// The panel runs from y 1180 down to 1180 - 720 = 460.
	/// </summary>
	public const float CANVAS_SCALE = 1.5f, PANEL_SIZE = 720, PANEL_TOP = 1180;

	public static void Register ()
	{
		// The screen size is set before any scene is built, so anything that reads Screen.width or
		// Screen.height while building or waking sees 1200 x 1920.
		Screen.width = SCREEN_WIDTH;
		Screen.height = SCREEN_HEIGHT;
		// Only the builder is stored here; Build runs when EngineHost.LoadScene ("Main") is
		// called.
		EngineHost.RegisterScene ("Main", Build);
		Resources.Register ("ColourBall", BuildColourBall);
		Resources.Register ("EffectLayerThumbnail", BuildEffectLayerThumbnail);
		Resources.Register ("TilePatternThumbnail", () => Make ("TilePatternThumbnail", null, 0, 0, 80, 80, typeof (Image), typeof (Button)));
	}

	/// <summary>
	/// The parent is set before the position, so x and y are local to the parent, or world
	/// coordinates for a root. Adding a component calls Wake, which does nothing while a scene or
	/// prefab is still being built. Because Awake is deferred, a child such as "selected" can be
	/// added after the component that looks it up in Awake.
	/// </summary>
	static GameObject Make (string name, Transform parent, float x, float y, float w, float h, params Type[] components)
	{
		GameObject g = new GameObject (name);
		g.transform.SetParent (parent, false);
		g.transform.localPosition = new Vector3 (x, y, 0);
		g.transform.rect = new Rect (0, 0, w, h);
		foreach (Type t in components)
			g.AddComponent (t);
		return g;
	}

	static GameObject MakeButton (string name, Transform parent, float x, float y, Action onClick)
	{
		// Every button is 160 x 80 and gets its Image before its Button.
		GameObject g = Make (name, parent, x, y, 160, 80, typeof (Image), typeof (Button));
		g.GetComponent<Button> ().onClick.AddListener (onClick);
		return g;
	}

	static GameObject BuildColourBall ()
	{
		// The colour image sits 5 units inside the 60-unit selection frame on each side: 5 + 50 +
		// 5 = 60.
		GameObject ball = Make ("ColourBall", null, 0, 0, 60, 60, typeof (ColourBall), typeof (Button));
		Make ("selected", ball.transform, 0, 0, 60, 60, typeof (Image));
		Make ("colour", ball.transform, 5, -5, 50, 50, typeof (Image));
		ball.GetComponent<Button> ().onClick.AddListener (ball.GetComponent<ColourBall> ().Select);
		return ball;
	}

	static GameObject BuildEffectLayerThumbnail ()
	{
		GameObject thumb = Make ("EffectLayerThumbnail", null, 0, 0, 80, 80, typeof (Image), typeof (EffectLayer), typeof (Button));
		Make ("enabled", thumb.transform, 0, 0, 80, 80, typeof (Image));
		// The label fills the top-right corner: it starts at x 40 and is 40 wide, so it ends at
		// the thumbnail's 80-unit edge.
		Make ("prolabel", thumb.transform, 40, 0, 40, 20, typeof (Image));
		thumb.GetComponent<Button> ().onClick.AddListener (thumb.GetComponent<EffectLayer> ().ToggleSelected);
		return thumb;
	}

	static void Build ()
	{
		// The camera and its PicSplitter come first, so the lambdas below can capture ps.
		GameObject camera = Make ("Main Camera", null, 0, 0, 0, 0, typeof (Camera), typeof (PicSplitter));
		PicSplitter ps = camera.GetComponent<PicSplitter> ();

		GameObject canvas = Make ("Canvas", null, 0, 0, SCREEN_WIDTH / CANVAS_SCALE, SCREEN_HEIGHT / CANVAS_SCALE, typeof (Canvas), typeof (CanvasScaler));
		canvas.GetComponent<Canvas> ().scaleFactor = CANVAS_SCALE;
		canvas.GetComponent<CanvasScaler> ().referenceResolution = new Vector2 (PANEL_SIZE, 1280);
		Transform c = canvas.transform;

		// The grid: the background, the picture and its effect images, and the nine tiles.
		Transform panel = Make ("Panel", c, 0, PANEL_TOP, PANEL_SIZE, PANEL_SIZE, typeof (GridLayoutGroup)).transform;
		Make ("TileBackground", panel, 0, 0, PANEL_SIZE, PANEL_SIZE, typeof (Image));
		Make ("SrcRawImage", panel, 0, 0, PANEL_SIZE, PANEL_SIZE, typeof (RawImage)).GetComponent<RawImage> ().texture = new Texture2D (512, 512);
		foreach (string image in new[] { "MaskImage", "HueImage", "OverlayImage" })
			Make (image, panel, 0, 0, PANEL_SIZE, PANEL_SIZE, typeof (RawImage));
		for (int i = 0; i < 9; i++)
		{
			// Tiles are laid out row-major, 240 = 720 / 3 units apart. For i = 5 (tile6), the
			// column is 5 % 3 = 2 and the row is 5 / 3 = 1, giving x 480 and y -240.
			GameObject tile = Make ("tile" + (i + 1), panel, i % 3 * 240, -(i / 3) * 240, 240, 240, typeof (Tile));
			Make ("selected", tile.transform, 0, 0, 240, 240, typeof (Image));
		}
		// The occluders hide what lies beside the panel; their pivots are on their inner edges.
		Make ("OccludePanelLeft", c, 0, PANEL_TOP, 40, PANEL_SIZE, typeof (Image));
		// 800 is the canvas width, 1200 / 1.5.
		Make ("OccludePanelRight", c, SCREEN_WIDTH / CANVAS_SCALE, PANEL_TOP, 40, PANEL_SIZE, typeof (Image));

		// The tray: tabs, thumbnails, colour balls and the opacity slider.
		Transform tray = Make ("Main Scroll View", c, 0, 0, 800, 460).transform;
		Transform tabs = Make ("Tabs", tray, 0, 460, 800, 60).transform;
		string[] tabNames = { "TilePatternTab", "MaskTab", "HueTab", "OverlayTab" };
		for (int i = 0; i < tabNames.Length; i++)
		{
			// The index is copied because all iterations of a for loop share i; the lambdas would
			// otherwise all see its final value, 4.
			int effect = i;
			// The button starts with an empty handler. The real listeners are added once TrayTab
			// exists, so TrayTab.Select runs before the PicSplitter call.
			GameObject tab = MakeButton (tabNames[i], tabs, i * 200, 0, () => { });
			tab.AddComponent<TrayTab> ();
			Make ("icon", tab.transform, 70, -10, 40, 40, typeof (RawImage));
			tab.GetComponent<Button> ().onClick.AddListener (tab.GetComponent<TrayTab> ().Select);
			tab.GetComponent<Button> ().onClick.AddListener (() =>
			{
				// Tab 0 is the tile pattern tab. Tabs 1 to 3 pass their own index as the effect
				// number.
				if (effect == 0)
					ps.SetActiveTilePatternTab ();
				else
					ps.SetActiveEffectTab (effect);
			});
		}
		Make ("EffectLayerThumbs", tray, 0, 380, 800, 100, typeof (HorizontalLayoutGroup));
		Make ("ColourBalls", tray, 0, 260, 800, 80, typeof (HorizontalLayoutGroup));
		GameObject slider = Make ("OpacitySlider", tray, 0, 140, 800, 60, typeof (Slider));
		// The slider's value is dropped; SetEffectLayerOpacity takes no argument.
		slider.GetComponent<Slider> ().onValueChanged.AddListener (v => ps.SetEffectLayerOpacity ());
		Make ("DisableEffectOpacityColour", tray, 0, 260, 800, 200, typeof (Image));

		// The buttons over the grid, the overlay that blocks them, and the progress indicator.
		MakeButton ("PickButton", c, 0, 1260, ps.PickImage);
		MakeButton ("Export", c, 640, 1260, ps.Save);
		GameObject disableOverlay = Make ("DisableOverlay", c, 0, 1280, 800, 1280, typeof (Image));
		GameObject progressBar = Make ("ProgressBar", c, 300, 900, 200, 200, typeof (RadialProgressBar));
		Make ("fill", progressBar.transform, 0, 0, 200, 200, typeof (Image));
		// The OK button starts inactive, 210 units below the top of the 200-tall progress bar, so
		// it sits just below the bar.
		MakeButton ("ButtonOK", progressBar.transform, 20, -210, ps.DismissSaveComplete).SetActive (false);

		// The panels: settings, help, upgrade and permissions.
		GameObject settings = Make ("Settings Panel", c, 0, 1280, 800, 1280);
		// The lambda captures the panel object, so ShowPanel and HidePanel receive the object
		// itself.
		MakeButton ("SettingsButton", c, 220, 1260, () => ps.ShowPanel (settings));
		MakeButton ("CloseSettings", settings.transform, 620, -20, () => ps.HidePanel (settings));
		int[] sizes = { 320, 640, -1 };
		string[] sizeNames = { "TileSize320", "TileSize640", "TileSizeMax" };
		string[] modeNames = { "OutputTilesOnly", "OutputTilesAndImage", "OutputImageOnly" };
		for (int i = 0; i < 3; i++)
		{
			// Both values are copied per iteration for the same reason as effect above. The mode
			// is one-based: OutputTilesOnly sends 1 and OutputImageOnly sends 3.
			int size = sizes[i], mode = i + 1;
			// Each size and mode button gets a 60 x 30 ProLabel child, inactive from the start.
			Make ("ProLabel", MakeButton (sizeNames[i], settings.transform, i * 260, -200, () => ps.SetTargetTileSize (size)).transform, 100, 0, 60, 30, typeof (Image)).SetActive (false);
			Make ("ProLabel", MakeButton (modeNames[i], settings.transform, i * 260, -400, () => ps.SetOutputMode (mode)).transform, 100, 0, 60, 30, typeof (Image)).SetActive (false);
		}
		Make ("TileTargetSizeChecked", settings.transform, 0, -200, 40, 40);
		Make ("OutputModeChecked", settings.transform, 0, -400, 40, 40);
		Transform colours = Make ("BackgroundColors", settings.transform, 0, -600, 800, 100).transform;
		Color[] backgrounds = { Color.white, new Color (0, 0, 0), Color.yellow, new Color (0.2f, 0.4f, 0.8f) };
		string[] backgroundNames = { "BackgroundWhite", "BackgroundBlack", "BackgroundYellow", "BackgroundBlue" };
		for (int i = 0; i < backgrounds.Length; i++)
			MakeButton (backgroundNames[i], colours, i * 180, 0, ps.SetTileBackgroundColorToThisButtonColor).GetComponent<Image> ().color = backgrounds[i];
		Make ("BackgroundColorChecked", settings.transform, 0, -600, 40, 40);
		MakeButton ("ToggleBackground", settings.transform, 0, -800, ps.TestToggleTileBackgroundColour);
		// SetActive calls Wake, which does nothing here because the scene is still being built.
		settings.SetActive (false);

		GameObject help = Make ("Help Panel", c, 0, 1280, 800, 1280);
		MakeButton ("HelpButton", c, 420, 1260, () => ps.ShowPanel (help));
		MakeButton ("CloseHelp", help.transform, 620, -20, () => ps.HidePanel (help));
		Make ("GetProTitle", help.transform, 0, -100, 800, 80, typeof (Text)).GetComponent<Text> ().text = "Get PRO";
		Make ("GetProText", help.transform, 0, -200, 800, 300, typeof (Text)).GetComponent<Text> ().text = "Bigger tiles, whole images and every mask and overlay.";
		MakeButton ("GetProButton", help.transform, 300, -600, ps.DownloadPro);
		help.SetActive (false);

		GameObject upgrade = Make ("Upgrade Panel", c, 0, 1280, 800, 1280);
		MakeButton ("UpgradeButton", upgrade.transform, 300, -600, ps.DownloadPro);
		MakeButton ("CloseUpgrade", upgrade.transform, 620, -20, () => ps.HidePanel (upgrade));

		GameObject permissions = Make ("Permissions Panel", c, 0, 1280, 800, 1280);
		MakeButton ("ClosePermissions", permissions.transform, 620, -20, () => ps.HidePanel (permissions));
		permissions.SetActive (false);

		// These fields are set only after the whole tree is built. LoadScene wakes the scene after
		// Build returns, so PicSplitter's Awake and Start already see them.
		ps.progressBar = progressBar;
		ps.disableOverlay = disableOverlay;
		ps.opacitySlider = slider;
	}
}
