/*
 * Drives the app through inherited helpers: Start brings it up (with lite for the lite build), Run
 * sends text commands such as click, pick, drag, pinch, key and slider, and the asserts read
 * objects by name through Get, written files through Saved, Pixel and Read, and console text
 * through Output. Some tests call Start twice to see what PlayerPrefs carried over. The test that
 * overwrites shared frame art puts the file back in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One test a job of the app, driven through the example host as a user drives the app,
/// then the rules that the jobs rest on.
/// </summary>
public class JobTests : SceneTest
{
	/// <summary>
	/// One character per tile in Tiles order, 1 where the tile is selected: all nine selected reads
	/// 111111111.
	/// </summary>
	static string Selection ()
	{
		return string.Concat (Tiles ().Select (t => t.IsSelected () ? "1" : "0"));
	}

	/// <summary>
	/// The checked marks sit under the option that is chosen, so the parent's name tells which
	/// option is marked.
	/// </summary>
	static string Parent (string name)
	{
		return Get (name).transform.parent.gameObject.name;
	}

	static Vector3 Centre (RectTransform t)
	{
		// Takes position as the top-left corner: half the scaled width goes right and half the
		// scaled height goes down.
		return t.position + new Vector3 (t.rect.width * t.lossyScale.x / 2, -t.rect.height * t.lossyScale.y / 2, 0);
	}

	[Fact]
	public void StartFitsTheSplashAndFillsTheTray ()
	{
		Start ();
		Assert.Equal (26, Get ("ColourBalls").GetComponentsInChildren<ColourBall> ().Length);
		GameObject thumbs = Get ("EffectLayerThumbs");
		// childCount counts every thumb: the 50 mask and 10 overlay layers seen on their tabs,
		// plus 8 pattern buttons. On the starting tab no EffectLayer is found.
		Assert.Equal (50 + 10 + 8, thumbs.transform.childCount);
		Assert.Equal (8, thumbs.GetComponentsInChildren<Button> ().Length);
		Assert.Empty (thumbs.GetComponentsInChildren<EffectLayer> ());
		Assert.True (Get<Image> ("DisableEffectOpacityColour").enabled);
		RectTransform img = Get ("SrcRawImage").transform;
		Assert.Equal (Get ("Panel").transform.position, img.position);
		Assert.Equal (1080, img.rect.width * img.lossyScale.x, 3);
		Assert.Equal ("111111111", Selection ());
		// Export stays off until a picture is picked.
		Assert.False (Get<Button> ("Export").interactable);
		Assert.Equal (new Vector2 (240, 240), Get<GridLayoutGroup> ("Panel").cellSize);
		// The 1080-pixel panel is centred on the 1200-pixel screen, and the occluders follow.
		Assert.Equal (60, Get ("Panel").transform.position.x);
		Assert.Equal (60, Get ("OccludePanelLeft").transform.position.x);
		Assert.Equal (1140, Get ("OccludePanelRight").transform.position.x);
	}

	[Fact]
	public void PickFitsThePictureAndACancelKeepsTheSplash ()
	{
		Start ();
		Run ("click EffectLayerThumbs 3", "pick " + Picture (300, 200, Blocks));
		RectTransform img = Get ("SrcRawImage").transform;
		Assert.Equal (300, img.GetComponent<RawImage> ().texture.width);
		Assert.Equal (1080, img.rect.width * img.lossyScale.x, 3);
		// The 3:2 picture fitted to 1080 screen pixels is 720 high on screen, which is 480 in the
		// rect at a scale of 1.5.
		Assert.Equal (480, img.rect.height);
		Assert.True (Get<Button> ("Export").interactable);
		Assert.Equal ("111111111", Selection ());

		// The text file cannot decode, and missing.png does not exist. Either way the 512-wide
		// splash stays, and no overlay or progress bar is left on.
		File.WriteAllText (Path.Combine (Dir, "broken.png"), "not a picture");
		foreach (string file in new[] { "missing.png", "broken.png" })
		{
			Run ("pick " + Path.Combine (Dir, file));
			Assert.Equal (512, Get<RawImage> ("SrcRawImage").texture.width);
			Assert.False (Get<Button> ("Export").interactable);
			Assert.False (Get ("DisableOverlay").activeSelf);
			Assert.False (Get ("ProgressBar").activeSelf);
		}
	}

	[Fact]
	public void DragMovesThePictureKeepingAMarginAndNotUnderAPanel ()
	{
		Start ();
		Run ("pick " + Picture (300, 200, Blocks), "drag 600 1230 30 -20");
		Transform img = Get ("SrcRawImage").transform;
		// 90 is the panel's left edge at 60 plus the 30 dragged, and y moves by the -20 dragged.
		Near (new Vector3 (90, 1750, 0), img.position);
		// The 1080 x 720 picture keeps 180 pixels (half a tile) inside the panel on every side.
		Run ("drag 600 1230 2000 0");
		// The left edge may go no further right than 180 inside the panel's right edge at 1140.
		Assert.Equal (1140 - 180, img.position.x, 2);
		Run ("drag 600 1230 -4000 0");
		// The right edge, 1080 further on, stays 180 inside the left edge at 60.
		Assert.Equal (60 + 180 - 1080, img.position.x, 2);
		Run ("drag 600 1760 0 -1060");
		// The panel runs from 690 up to 1770, and the picture's top edge stays 180 above its
		// bottom.
		Assert.Equal (690 + 180, img.position.y, 2);
		Run ("drag 600 700 0 1060", "drag 600 700 0 1060");
		// From 870, one drag reaches 1930. The second would reach 2990 and is held at 2310.
		Assert.Equal (1770 - 180 + 720, img.position.y, 2);

		Vector3 before = img.position;
		// Neither a drag while settings are open nor one while DisableOverlay is active moves the
		// picture.
		Run ("click SettingsButton", "drag 600 1230 30 -20", "click CloseSettings");
		Get ("DisableOverlay").SetActive (true);
		Run ("drag 600 1230 30 -20");
		Assert.Equal (before, img.position);
	}

	[Fact]
	public void PinchZoomsAboutTheCentreBetweenAThirdAndThreeTimes ()
	{
		Start ();
		Run ("pick " + Picture (300, 200, Blocks));
		RectTransform img = Get ("SrcRawImage").transform;
		Vector3 centre = Centre (img);
		Run ("pinch 600 1230 200 300");
		Assert.Equal (1.5f, img.localScale.x, 3);
		Near (centre, Centre (img));
		// Each step adds 0.9: the step that would pass three times is refused.
		Run ("pinch 600 1230 100 1000");
		// From 1.5 the steps give 2.4, and the next step, 3.3, is refused.
		Assert.Equal (2.4f, img.localScale.x, 3);
		// Each step takes 0.09: the step that would reach a third is refused.
		Run ("pinch 600 1230 1000 100", "pinch 600 1230 1000 100", "pinch 600 1230 1000 100");
		// Twenty-two steps of 0.09 bring 2.4 down to 0.42. The next step, 0.33, is under a third.
		Assert.Equal (0.42f, img.localScale.x, 3);
	}

	[Fact]
	public void KeysZoomMoveAndSave ()
	{
		Start ();
		Run ("pick " + Picture (300, 200, Blocks), "key Z");
		Transform img = Get ("SrcRawImage").transform;
		// Z multiplies the scale by 0.9 and X divides it by 0.9.
		Assert.Equal (0.9f, img.localScale.x, 4);
		Run ("key X");
		Assert.Equal (1f, img.localScale.x, 4);
		for (int i = 0; i < 15; i++)
			Run ("key X");
		// Ten steps up give (1/0.9)^10, about 2.87. An eleventh would give about 3.19, past three,
		// so the extra presses do nothing.
		Assert.Equal (Math.Pow (1 / 0.9, 10), img.localScale.x, 3);
		for (int i = 0; i < 30; i++)
			Run ("key Z");
		// 0.9^10 is about 0.349. 0.9^11, about 0.314, would fall below a third.
		Assert.Equal (Math.Pow (0.9, 10), img.localScale.x, 3);
		float x = img.position.x;
		Run ("key M");
		// M moves the picture one tile, 360, which is a third of the 1080-pixel panel.
		Assert.Equal (x + 360, img.position.x, 2);
		Run ("key S");
		// S saves the nine tiles of the default output.
		Assert.Equal (9, Saved.Length);
	}

	[Fact]
	public void PatternThumbsSelectTheirTiles ()
	{
		Start ();
		Run ("click EffectLayerThumbs 7");
		// Thumb 7 selects every other tile, and thumb 4 leaves the third column out.
		Assert.Equal ("101010101", Selection ());
		Assert.False (Get ("tile2").transform.Find ("selected").GetComponent<Image> ().enabled);
		Run ("click EffectLayerThumbs 4");
		Assert.Equal ("110110110", Selection ());
	}

	[Fact]
	public void TabsShowTheirThumbsAndControls ()
	{
		Start ();
		GameObject thumbs = Get ("EffectLayerThumbs");
		// The tray is scrolled away first to show that a tab click brings it back to x 0.
		thumbs.transform.position = new Vector3 (-500, 0, 0);
		Run ("click MaskTab");
		EffectLayer[] shown = thumbs.GetComponentsInChildren<EffectLayer> ();
		Assert.Equal (50, shown.Length);
		Assert.All (shown, l => Assert.Equal (EffectLayer.LAYER_TYPE_MASK, l.GetLayerType ()));
		Assert.Equal (0, thumbs.transform.position.x);
		Assert.Equal (Color.white, Get<RawImage> ("MaskTab").color);
		Assert.Equal (new Color (0, 0, 0), Get ("MaskTab").transform.Find ("icon").GetComponent<RawImage> ().color);
		Assert.Equal (new Color (0, 0, 0), Get<RawImage> ("OverlayTab").color);
		Assert.False (Get<Image> ("DisableEffectOpacityColour").enabled);

		// Opacity is kept per tab: 0.4 for the mask and 0.7 for the overlay, and going back to the
		// mask shows 0.4 again.
		Run ("click EffectLayerThumbs 1", "slider 0.4", "click OverlayTab", "click EffectLayerThumbs 1", "slider 0.7");
		Assert.Equal (10, thumbs.GetComponentsInChildren<EffectLayer> ().Length);
		Run ("click MaskTab");
		Assert.Equal (0.4f, Get<Slider> ("OpacitySlider").value, 4);
		Run ("click TilePatternTab");
		Assert.Empty (thumbs.GetComponentsInChildren<EffectLayer> ());
		Assert.True (Get<Image> ("DisableEffectOpacityColour").enabled);
	}

	[Fact]
	public void EffectThumbsTurnTheirLayerOnAndOff ()
	{
		Start ();
		Run ("click MaskTab", "click EffectLayerThumbs 2");
		GameObject mask = Get ("MaskImage");
		Image mark = Get ("EffectLayerThumbs").transform.GetChild (1).Find ("enabled").GetComponent<Image> ();
		Assert.True (mask.activeSelf);
		Assert.Equal (1, mask.GetComponent<RawImage> ().texture.width);
		Assert.True (mark.enabled);
		// A second click on the same thumb turns the layer and its enabled mark off.
		Run ("click EffectLayerThumbs 2");
		Assert.False (mask.activeSelf);
		Assert.False (mark.enabled);
		Run ("click OverlayTab", "click EffectLayerThumbs 1");
		Assert.True (Get ("OverlayImage").activeSelf);
		Assert.NotNull (Get<RawImage> ("OverlayImage").texture);
		EffectLayer made = new EffectLayer (EffectLayer.LAYER_TYPE_MASK, "frame3", mask, false);
		// A mask layer made with false as its last argument names masks/<name>-inverted.png.
		Assert.Equal ("masks/frame3-inverted.png", made.GetNativePath ());
	}

	[Fact]
	public void ColourBallsColourTheActiveLayerAndMarkOneBall ()
	{
		Start ();
		Run ("click MaskTab", "click EffectLayerThumbs 1", "slider 0.5", "click ColourBalls 18");
		// Ball 18 is index 17 and gives red; the alpha 0.5 comes from the slider.
		Assert.Equal (new Color (1, 0, 0, 0.5f), Get<RawImage> ("MaskImage").color);
		ColourBall[] balls = Get ("ColourBalls").GetComponentsInChildren<ColourBall> ();
		Assert.Equal (new[] { 17 }, Enumerable.Range (0, 26).Where (i => balls[i].IsSelected ()));
		// While a drag goes on the colour still changes, but the mark stays where it was.
		EngineHost.Frame (Program.FRAME, Program.Finger (0, 600, 1230, TouchPhase.Began));
		EngineHost.Frame (Program.FRAME, Program.Finger (0, 620, 1230, TouchPhase.Moved));
		Run ("click ColourBalls 7");
		Assert.Equal (new Color (0, 0, 1, 0.5f), Get<RawImage> ("MaskImage").color);
		Assert.True (balls[17].IsSelected ());
		Assert.False (balls[6].IsSelected ());
	}

	[Fact]
	public void SliderSetsTheLayerOpacity ()
	{
		Start ();
		Run ("click OverlayTab", "click EffectLayerThumbs 3", "slider 0.3");
		Assert.Equal (0.3f, Get<RawImage> ("OverlayImage").color.a, 5);
		// Child 52 is the third overlay thumb, after the 50 mask thumbs at 0 to 49.
		Assert.Equal (0.3f, Get ("EffectLayerThumbs").transform.GetChild (52).GetComponent<EffectLayer> ().GetOpacity (), 5);
	}

	[Fact]
	public void SettingsAreMarkedKeptAndReadBackAtTheNextStart ()
	{
		Start ();
		Run ("click SettingsButton", "click TileSizeMax", "click OutputTilesAndImage", "click BackgroundYellow");
		Assert.Equal ("TileSizeMax", Parent ("TileTargetSizeChecked"));
		Assert.Equal ("BackgroundYellow", Parent ("BackgroundColorChecked"));
		Assert.Equal (Color.yellow, Get<Image> ("TileBackground").color);
		Run ("click ToggleBackground");
		Assert.Equal (Color.white, Get<Image> ("TileBackground").color);
		// After two toggles the background is yellow again, and 320 is the last size chosen, which
		// is what the second Start must read back.
		Run ("click ToggleBackground", "click TileSize320");

		Start ();
		Assert.Equal (Color.yellow, Get<Image> ("TileBackground").color);
		Run ("click SettingsButton");
		Assert.Equal ("TileSize320", Parent ("TileTargetSizeChecked"));
		Assert.Equal ("OutputTilesAndImage", Parent ("OutputModeChecked"));
		Assert.Equal ("BackgroundYellow", Parent ("BackgroundColorChecked"));
	}

	[Fact]
	public void HelpThanksTheFullBuildAndTheLiteBuildOpensTheStore ()
	{
		Start ();
		Run ("click HelpButton");
		Assert.Equal ("Thank You", Get<Text> ("GetProTitle").text);
		Assert.False (Get ("GetProButton").activeSelf);
		Start (lite: true);
		Run ("click HelpButton", "click GetProButton");
		// Application.OpenURL writes its address as a console line, so the store address is
		// checked in Output.
		Assert.Contains ("OpenURL: market://details?id=com.Tallavex.InstaSplit" + Environment.NewLine, Output.ToString ());
	}

	[Fact]
	public void SaveWritesTheGridAsTheScreenShowsIt ()
	{
		string art = Path.Combine (Application.streamingAssetsPath, "masks", "frame2.png");
		byte[] blank = File.ReadAllBytes (art);
		// The frame's top-left quarter is opaque white, the rest clear.
		Picture (2, 2, (x, y) => x + y == 0 ? new Color32 (255, 255, 255, 255) : new Color32 (), art);
		try
		{
			Start ();
			Run ("click SettingsButton", "click TileSize320", "click OutputTilesAndImage", "click BackgroundBlue", "click CloseSettings",
				"pick " + Picture (300, 200, Blocks), "drag 600 1230 150 -60", "key X",
				"click MaskTab", "click EffectLayerThumbs 2", "click ColourBalls 18", "slider 0.5");
			Image fill = Get ("ProgressBar").transform.Find ("fill").GetComponent<Image> ();
			EngineHost.Click (Get<Button> ("Export"));
			List<float> progress = new List<float> ();
			// Steps at most 1000 frames while the bar shows, and the overlay must block input for
			// the whole save.
			for (int i = 0; i < 1000 && Get ("ProgressBar").activeSelf; i++)
			{
				Assert.True (Get ("DisableOverlay").activeSelf);
				EngineHost.Frame (Program.FRAME);
				progress.Add (fill.fillAmount);
			}
			// The fill never goes back, passes through values between 0 and 1, and ends full.
			Assert.Equal (progress.OrderBy (p => p), progress);
			Assert.Contains (progress, p => p > 0 && p < 1);
			Assert.Equal (1, progress.Last ());
			Assert.False (Get ("DisableOverlay").activeSelf);
			// Nine tiles plus image1.png, since OutputTilesAndImage was chosen.
			Assert.Equal (10, Saved.Length);

			// Points of the screen: beside the picture, in its blue, in its green just above its
			// bottom edge, and beside it under the half-opaque red frame.
			RectTransform img = Get ("SrcRawImage").transform;
			Vector3 panel = Get ("Panel").transform.position;
			foreach (Vector2 s in new[] { new Vector2 (100, 800), new Vector2 (1000, 1400), new Vector2 (700, 965), new Vector2 (100, 1500) })
			{
				// Maps a screen point to a source pixel: u runs 0 to 300 across the picture's
				// screen width, and v runs 0 to 200 down from its top edge.
				float u = (s.x - img.position.x) / (img.rect.width * img.lossyScale.x) * 300;
				float v = (img.position.y - s.y) / (img.rect.height * img.lossyScale.y) * 200;
				// Outside the picture the blue background chosen in settings shows.
				Color shown = u >= 0 && u < 300 && v >= 0 && v < 200 ? Blocks ((int)u, (int)v) : new Color (0.2f, 0.4f, 0.8f);
				// 1080 screen pixels become 960 output pixels, three tiles of 320. For example, x
				// 1000 gives fx (1000 - 60) / 1080 × 960 = 835, in column 2.
				int fx = (int)((s.x - panel.x) / 1080 * 960), fy = (int)((panel.y - s.y) / 1080 * 960);
				if (fx < 480 && fy < 480)
					shown = new Color ((shown.r + 1) / 2, shown.g / 2, shown.b / 2);
				Color32 expected = shown, tile = Pixel ("tile" + (fy / 320 * 3 + fx / 320 + 1) + ".png", fx % 320, fy % 320);
				// Allows a summed channel error under 6 in 0 to 255 units.
				Assert.True (Math.Abs (expected.r - tile.r) + Math.Abs (expected.g - tile.g) + Math.Abs (expected.b - tile.b) < 6, expected + " / " + tile + " at " + s);
				// The full image must match the tiles pixel for pixel.
				Assert.Equal (tile, Pixel ("image1.png", fx, fy));
			}
		}
		finally
		{
			File.WriteAllBytes (art, blank);
		}
	}

	[Fact]
	public void SaveRefusesWithoutGalleryOrTilesAndKeepsTheFullSizeImageOnly ()
	{
		Start ();
		// Picture returns a file path, and no folder can be made inside a file, so saving shows
		// the Permissions panel.
		NativeToolkit.GalleryPath = Path.Combine (Picture (1, 1, Blocks), "gallery");
		Run ("key S");
		Assert.True (Get ("Permissions Panel").activeSelf);
		Run ("click ClosePermissions");
		NativeToolkit.GalleryPath = Gallery;
		for (int i = 1; i <= 9; i++)
			Splitter.DisableTile (i);
		Run ("key S");
		Assert.Empty (Saved);
		Assert.False (Get ("ProgressBar").activeSelf);

		Run ("click SettingsButton", "click TileSizeMax", "click OutputImageOnly", "click CloseSettings", "pick " + Picture (300, 200, Blocks), "click Export");
		Assert.Equal (new[] { "image1.png" }, Saved);
		Assert.Equal (300, Read ("image1.png").Height);
		Assert.Equal (Red, Pixel ("image1.png", 10, 10));
		// The full-size image is 300 square for the 300 by 200 picture, so rows from 200 down are
		// the white background.
		Assert.Equal (new Color32 (255, 255, 255, 255), Pixel ("image1.png", 10, 250));
	}

	[Fact]
	public void TheLiteBuildHoldsBackProFeaturesAndShowsAds ()
	{
		Start ();
		Run ("click SettingsButton", "click TileSize640", "click OutputImageOnly");
		Start (lite: true);
		// Starting the lite build wrote the pro choices back as targetTileSize 320 and outputMode
		// 1. The later refused clicks must leave this file unchanged.
		string prefs = File.ReadAllText (Path.Combine (Dir, "data", "PlayerPrefs.txt"));
		Assert.Contains ("targetTileSize 320", prefs);
		Assert.Contains ("outputMode 1", prefs);
		Assert.Contains ("Ads: started", Output.ToString ());
		Assert.Equal (50, Get ("Main Scroll View").transform.position.y);

		foreach (string proOption in new[] { "TileSize640", "TileSizeMax", "OutputTilesAndImage", "OutputImageOnly" })
		{
			Run ("click SettingsButton");
			Assert.True (Get (proOption).transform.Find ("ProLabel").gameObject.activeSelf);
			Run ("click " + proOption);
			Assert.False (Get ("Settings Panel").activeSelf);
			Assert.True (Get ("Upgrade Panel").activeSelf);
			Run ("click CloseUpgrade");
		}
		Assert.Equal (prefs, File.ReadAllText (Path.Combine (Dir, "data", "PlayerPrefs.txt")));

		Run ("pick " + Picture (300, 200, Blocks), "click MaskTab");
		Transform thumbs = Get ("EffectLayerThumbs").transform;
		// Children 1 and 2 are the thumbs clicked as 2 and 3: the second mask is free and the
		// third is marked pro.
		Assert.False (thumbs.GetChild (1).Find ("prolabel").GetComponent<Image> ().enabled);
		Assert.True (thumbs.GetChild (2).Find ("prolabel").GetComponent<Image> ().enabled);
		Run ("click EffectLayerThumbs 3", "click Export");
		Assert.True (Get ("Upgrade Panel").activeSelf);
		Assert.Empty (Saved);
		Run ("click CloseUpgrade", "click EffectLayerThumbs 2", "click Export");
		Assert.Equal (9, Saved.Length);
		Assert.Equal (320, Read ("tile1.png").Width);
		// The first lite export shows no video ad, and the second one does.
		Assert.DoesNotContain ("video ad", Output.ToString ());
		Run ("click Export");
		Assert.Contains ("Ads: video ad shown", Output.ToString ());
	}

	[Fact]
	public void AnimatedObjectTurnsTwoDegreesAFrame ()
	{
		EngineHost.Reset ();
		EngineHost.RegisterScene ("Spin", () => new GameObject ("Cube").AddComponent<AnimatedObject> ());
		EngineHost.LoadScene ("Spin");
		// Stopping 0.001 short of three frame lengths gives three frames, so the angle is 3 × 2 =
		// 6 degrees.
		EngineHost.Run (3 * Program.FRAME - 0.001f, Program.FRAME);
		Transform cube = GameObject.Find ("Cube").transform;
		Assert.Equal (6, cube.rotation.eulerAngles.y, 3);
		demo.RotationEnalbed = false;
		// With RotationEnalbed false, a frame leaves the angle at 6.
		EngineHost.Frame (Program.FRAME);
		demo.RotationEnalbed = true;
		Assert.Equal (6, cube.rotation.eulerAngles.y, 3);
	}
}
