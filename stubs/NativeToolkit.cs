// Replacement for the Native Toolkit plug-in and the app's native side (not their code): the
// phone's picker (the chosen file comes from the host), the gallery folder, and the tile
// pipeline, which composes one working image and writes it, or squares of it, as PNG files.
using System;
using System.IO;
using StbImageWriteSharp;
using UnityEngine;

public static class NativeToolkit
{
	public static event Action<int, int> OnSetImageDimensions;
	public static event Action<Texture2D, string> OnImagePicked;

	// The file that the user chooses in the picker; null when the user cancels.
	public static string ChosenFile { get; set; }

	public static string GalleryPath { get; set; } = "Gallery";

	// The working image: RGBA, rows from the top, _size pixels square.
	static byte[] _work = new byte[0];
	static int _size;

	public static void PickImage ()
	{
		string path = ChosenFile;
		ChosenFile = null;
		Texture2D picture = path == null ? null : Texture2D.Load (path);
		if (picture == null)
		{
			OnImagePicked?.Invoke (null, null);
			return;
		}
		OnSetImageDimensions?.Invoke (picture.width, picture.height);
		OnImagePicked?.Invoke (picture, path);
	}

	// 1 when the gallery folder can be made and written (the storage permission), else 0.
	public static int IsGalleryAccessible ()
	{
		try
		{
			Directory.CreateDirectory (GalleryPath);
			string probe = Path.Combine (GalleryPath, ".probe");
			File.WriteAllText (probe, "");
			File.Delete (probe);
			return 1;
		}
		catch (Exception)
		{
			return 0;
		}
	}

	// A transparent 3*tilePixels square holding the picture scaled to a width of
	// 3*tilePixels*relativeScale, its top-left corner at (-x*k, y*k), k = 3*tilePixels / its width.
	public static void LoadTileImageRectOfInterest (string path, int x, int y, int tilePixels, float relativeScale)
	{
		_size = 3 * tilePixels;
		_work = new byte[_size * _size * 4];
		Texture2D picture = path == null ? null : Texture2D.Load (path);
		if (picture == null)
			return;
		float k = (float)_size / picture.width;
		float scale = k * relativeScale;
		Draw (picture, -x * k, y * k, scale, scale, (src, dst) => Array.Copy (picture.data, src, _work, dst, 4));
	}

	// The StreamingAssets picture stretched over the working image, tinted by (r, g, b), its alpha
	// times a, laid over it.
	public static void ApplyOverlay (string path, float r, float g, float b, float a)
	{
		Texture2D overlay = Texture2D.Load (Path.Combine (Application.streamingAssetsPath, path));
		if (overlay == null)
			return;
		float[] tint = { r, g, b, a }, c = new float[4];
		Draw (overlay, 0, 0, (float)_size / overlay.width, (float)_size / overlay.height, (src, dst) =>
		{
			for (int i = 0; i < 4; i++)
				c[i] = overlay.data[src + i] / 255f * tint[i];
			Over (c, dst);
		});
	}

	// The working image laid over the colour.
	public static void ApplyBackground (float r, float g, float b, float a)
	{
		float[] background = { r, g, b, a }, c = new float[4];
		for (int p = 0; p < _work.Length; p += 4)
		{
			for (int i = 0; i < 4; i++)
				c[i] = _work[p + i] / 255f;
			for (int i = 0; i < 4; i++)
				_work[p + i] = Color32.Byte (background[i]);
			Over (c, p);
		}
	}

	public static void SaveFinalImage ()
	{
		Write ("image", _work, _size);
	}

	// The tilePixels square at (x, y), rows from the top.
	public static void SaveTileImage (int x, int y, int tilePixels)
	{
		byte[] tile = new byte[tilePixels * tilePixels * 4];
		for (int row = 0; row < tilePixels; row++)
			Array.Copy (_work, ((y + row) * _size + x) * 4, tile, row * tilePixels * 4, tilePixels * 4);
		Write ("tile", tile, tilePixels);
	}

	// Nearest-neighbour: each working pixel whose centre falls on the picture, placed at (left,
	// top) and scaled, is handed its source pixel; the picture's rows are kept bottom first.
	static void Draw (Texture2D picture, float left, float top, float scaleX, float scaleY, Action<int, int> put)
	{
		for (int j = 0; j < _size; j++)
		{
			int sy = (int)Math.Floor ((j + 0.5f - top) / scaleY);
			for (int i = 0; i < _size && sy >= 0 && sy < picture.height; i++)
			{
				int sx = (int)Math.Floor ((i + 0.5f - left) / scaleX);
				if (sx >= 0 && sx < picture.width)
					put (((picture.height - 1 - sy) * picture.width + sx) * 4, (j * _size + i) * 4);
			}
		}
	}

	// Lays the colour c (straight alpha) over the working pixel at p.
	static void Over (float[] c, int p)
	{
		float under = _work[p + 3] / 255f * (1 - c[3]);
		float alpha = c[3] + under;
		for (int i = 0; i < 3; i++)
			_work[p + i] = Color32.Byte (alpha == 0 ? 0 : (c[i] * c[3] + _work[p + i] / 255f * under) / alpha);
		_work[p + 3] = Color32.Byte (alpha);
	}

	// Numbered so that no file is overwritten.
	static void Write (string kind, byte[] pixels, int size)
	{
		Directory.CreateDirectory (GalleryPath);
		int n = 1;
		while (File.Exists (Path.Combine (GalleryPath, kind + n + ".png")))
			n++;
		using (FileStream file = File.Create (Path.Combine (GalleryPath, kind + n + ".png")))
			new ImageWriter ().WritePng (pixels, size, size, ColorComponents.RedGreenBlueAlpha, file);
	}
}
