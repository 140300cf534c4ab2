// Stand-in for the Unity engine (not Unity's code): textures, WWW, Resources, PlayerPrefs,
// Application, Debug, Input, Screen, Time, Camera, Canvas and SceneManager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using StbImageSharp;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width, height;
	}

	public class Sprite : Object
	{
	}

	// Pixels are RGBA bytes, bottom row first, as Unity keeps them.
	public class Texture2D : Texture
	{
		internal byte[] data;

		public Texture2D (int width, int height)
		{
			this.width = width;
			this.height = height;
			data = new byte[width * height * 4];
		}

		// Decodes a PNG or JPEG file; null for a missing or unreadable one.
		internal static Texture2D Load (string path)
		{
			try
			{
				ImageResult image = ImageResult.FromMemory (File.ReadAllBytes (path), ColorComponents.RedGreenBlueAlpha);
				Texture2D t = new Texture2D (image.Width, image.Height);
				int row = image.Width * 4;
				for (int y = 0; y < image.Height; y++)
					Array.Copy (image.Data, y * row, t.data, (image.Height - 1 - y) * row, row);
				return t;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public Color[] GetPixels ()
		{
			return GetPixels (0, 0, width, height, 0);
		}

		/// <summary>
		/// miplevel is ignored and the base level is always read, where Unity reads the given mip
		/// level.
		/// </summary>
		public Color[] GetPixels (int x, int y, int blockWidth, int blockHeight, int miplevel)
		{
			Color[] pixels = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					int p = ((y + j) * width + x + i) * 4;
					pixels[j * blockWidth + i] = new Color32 (data[p], data[p + 1], data[p + 2], data[p + 3]);
				}
			}
			return pixels;
		}

		public void SetPixels (Color[] pixels)
		{
			for (int i = 0; i < pixels.Length; i++)
			{
				Color32 c = pixels[i];
				data[i * 4] = c.r;
				data[i * 4 + 1] = c.g;
				data[i * 4 + 2] = c.b;
				data[i * 4 + 3] = c.a;
			}
		}

		// Uploads to the GPU in Unity; there is none here.
		public void Apply ()
		{
		}
	}

	// Loads at once: file:// paths, and Unity Android's jar:file://<dataPath>!/assets/<P>, which
	// names <streamingAssetsPath>/<P>.
	public class WWW
	{
		public Texture2D texture;
		public string error;

		public WWW (string url)
		{
			int assets = url.IndexOf ("!/assets/");
			string path = assets >= 0 ? Path.Combine (Application.streamingAssetsPath, url.Substring (assets + 9)) : url.Replace ("file://", "");
			texture = Texture2D.Load (path);
			if (texture == null)
				error = "cannot load " + url;
		}
	}

	public static class Resources
	{
		internal class Prefab : Object
		{
			internal Func<GameObject> build;
		}

		internal static Dictionary<string, Prefab> prefabs = new Dictionary<string, Prefab> ();

		// The host registers each prefab as a function that builds it.
		public static void Register (string path, Func<GameObject> build)
		{
			prefabs[path] = new Prefab { name = path, build = build };
		}

		public static Object Load (string path)
		{
			return prefabs.TryGetValue (path, out Prefab p) ? p : null;
		}

		public static T Load<T> (string path) where T : Object
		{
			return Load (path) as T;
		}

		/// <summary>
		/// Returns nothing and runs a full garbage collection in this stub, where Unity returns an
		/// AsyncOperation that unloads unreferenced assets.
		/// </summary>
		public static void UnloadUnusedAssets ()
		{
			GC.Collect ();
		}
	}

	// Kept as lines "key value" in a file under Application.persistentDataPath.
	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> values;

		static string FilePath { get { return Path.Combine (Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = File.Exists (FilePath) ? File.ReadAllLines (FilePath).Select (l => l.Split (' ')).ToDictionary (p => p[0], p => p[1]) : new Dictionary<string, string> ();
				}
				return values;
			}
		}

		static float Get (string key, float defaultValue)
		{
			return Values.TryGetValue (key, out string v) ? float.Parse (v, CultureInfo.InvariantCulture) : defaultValue;
		}

		/// <summary>
		/// Each set rewrites the whole file at once in this stub. Unity writes PlayerPrefs to disk
		/// on Save or when the application quits.
		/// </summary>
		static void Set (string key, float value)
		{
			Values[key] = value.ToString ("R", CultureInfo.InvariantCulture);
			Directory.CreateDirectory (Application.persistentDataPath);
			File.WriteAllLines (FilePath, Values.Select (p => p.Key + " " + p.Value));
		}

		public static int GetInt (string key, int defaultValue) { return (int)Get (key, defaultValue); }
		public static float GetFloat (string key, float defaultValue) { return Get (key, defaultValue); }
		/// <summary>
		/// Ints are kept as floats in this stub, so values past 2^24 lose precision, unlike Unity,
		/// which stores ints as ints.
		/// </summary>
		public static void SetInt (string key, int value) { Set (key, value); }
		public static void SetFloat (string key, float value) { Set (key, value); }
	}

	public static class Application
	{
		public static string identifier = "";
		public static string persistentDataPath = "PersistentData";
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd ('/'); } }
		public static string streamingAssetsPath { get { return Path.Combine (AppContext.BaseDirectory, "StreamingAssets"); } }
		public static bool isEditor { get { return false; } }

		// The phone would hand the address to the store app.
		public static void OpenURL (string url)
		{
			Console.WriteLine ("OpenURL: " + url);
		}
	}

	public static class Debug
	{
		public static void Log (object message)
		{
			Console.WriteLine (message);
		}
	}

	public enum KeyCode { M, S, X, Z }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode> ();
		public static Touch[] touches { get; internal set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }

		public static Touch GetTouch (int index) { return touches[index]; }
		public static bool GetKeyDown (KeyCode key) { return keysDown.Contains (key); }
	}

	public static class Screen
	{
		public static int width, height;
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public class Camera : Behaviour
	{
		public static Camera main
		{
			// Any active object with a Camera qualifies in this stub, where Unity's Camera.main is
			// the first enabled camera tagged MainCamera.
			get { return GameObject.all.Where (g => g.activeInHierarchy).Select (g => g.GetComponent<Camera> ()).FirstOrDefault (c => c != null); }
		}
	}

	// An overlay canvas: its scale factor is its transform's scale.
	public class Canvas : Behaviour
	{
		public float scaleFactor
		{
			get { return transform.localScale.x; }
			set { transform.localScale = new Vector3 (value, value, value); }
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// As in Unity, the scene changes at the end of the frame.
		public static void LoadScene (string name)
		{
			EngineHost.pendingScene = name;
		}
	}
}
