/*
 * Base class for tests that start the Main scene in a fresh temporary folder and capture its
 * console output. The constructor sends Console.Out into Output, and Dispose restores it and
 * deletes the folder. Start points the data and gallery paths into that folder before the scene
 * starts. Helpers run commands, find objects, write PNG inputs and read gallery images back.
 * Parallel runs are off because the console and these paths are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>
/// Starts the example host's Main scene with its own settings and gallery folders, and reads
/// what it prints.
/// </summary>
public abstract class SceneTest : IDisposable
{
	protected static readonly Color32 Red = new Color32 (255, 0, 0, 255), Green = new Color32 (0, 255, 0, 255), Blue = new Color32 (0, 0, 255, 255);
	protected readonly string Dir = Directory.CreateTempSubdirectory ("grid").FullName;
	protected readonly StringWriter Output = new StringWriter ();
	/// <summary>
	/// Captured before the constructor redirects the console, so Dispose can restore it.
	/// </summary>
	readonly TextWriter _console = Console.Out;

	protected SceneTest ()
	{
		Console.SetOut (Output);
	}

	public void Dispose ()
	{
		Console.SetOut (_console);
		Directory.Delete (Dir, true);
	}

	protected string Gallery { get { return Path.Combine (Dir, "gallery"); } }
	/// <summary>
	/// Names are sorted so tests can compare them in order; Directory.GetFiles throws if the
	/// gallery folder was never created.
	/// </summary>
	protected string[] Saved { get { return Directory.GetFiles (Gallery).Select (Path.GetFileName).OrderBy (f => f).ToArray (); } }
	protected static PicSplitter Splitter { get { return Camera.main.GetComponent<PicSplitter> (); } }

	protected void Start (bool lite = false)
	{
		Application.persistentDataPath = Path.Combine (Dir, "data");
		NativeToolkit.GalleryPath = Gallery;
		Program.Start (lite);
	}

	protected static void Run (params string[] commands)
	{
		foreach (string c in commands)
			Program.Execute (c);
	}

	protected static GameObject Get (string name)
	{
		return Program.Find (name);
	}

	protected static T Get<T> (string name)
	{
		return Program.Find (name).GetComponent<T> ();
	}

	protected static IEnumerable<Tile> Tiles ()
	{
		// Looks up the nine objects named tile1 to tile9.
		return Enumerable.Range (1, 9).Select (i => Get<Tile> ("tile" + i));
	}

	// 300 x 200: red on the left and blue on the right of the top two thirds, green below.
	protected static Color32 Blocks (int x, int y)
	{
		// For example, (10, 150) is green, (200, 50) is blue and (149, 0) is red.
		return y >= 133 ? Green : x < 150 ? Red : Blue;
	}

	// Writes a PNG whose pixel (x, y), rows from the top, has the colour paint gives.
	protected string Picture (int w, int h, Func<int, int, Color32> paint, string path = null)
	{
		byte[] data = new byte[w * h * 4];
		for (int i = 0; i < w * h; i++)
		{
			// Pixels are row-major: with w = 300, i = 450 gives x = 150, y = 1.
			Color32 c = paint (i % w, i / w);
			new[] { c.r, c.g, c.b, c.a }.CopyTo (data, i * 4);
		}
		// The default name depends only on the width, so a second picture of the same width
		// overwrites the first.
		path = path ?? Path.Combine (Dir, "picture" + w + ".png");
		using (FileStream file = File.Create (path))
			new ImageWriter ().WritePng (data, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, file);
		return path;
	}

	protected ImageResult Read (string file)
	{
		return ImageResult.FromMemory (File.ReadAllBytes (Path.Combine (Gallery, file)), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
	}

	protected Color32 Pixel (string file, int x, int y)
	{
		ImageResult image = Read (file);
		// Four RGBA bytes per pixel, rows from the top.
		int p = (y * image.Width + x) * 4;
		return new Color32 (image.Data[p], image.Data[p + 1], image.Data[p + 2], image.Data[p + 3]);
	}

	protected static void Near (Vector3 expected, Vector3 actual)
	{
		// Compares to two decimal places and ignores z.
		Assert.Equal (expected.x, actual.x, 2);
		Assert.Equal (expected.y, actual.y, 2);
	}
}
