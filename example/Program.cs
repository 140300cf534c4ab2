/*
 * Drives the app from text commands. Main starts the scene with either the lite or the full
 * identifier, then passes each input line to Execute until input ends or "quit" arrives. Execute
 * splits a line into words and checks the numeric arguments of commands that need them. It then
 * turns the command into host calls: a button click, a file pick, touch frames, a key, a slider
 * value, timed frames or a printout. Every handled command ends with one frame and a Settle, so
 * waiting coroutines and scene loads finish before the next line. Find searches only the trees
 * under Main Camera and Canvas.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host: plays the phone for the app. It loads the Main scene, runs its frames and turns each
/// command line into taps, drags, pinches and key presses. Positions are screen pixels, y upwards.
/// </summary>
public static class Program
{
	/// <summary>
	/// Thirty frames per second of game time.
	/// </summary>
	public const float FRAME = 1f / 30f;
	public const string FULL_ID = "com.Tallavex.InstaSplit", LITE_ID = FULL_ID + "Lite";
	/// <summary>
	/// A drag or pinch sends STEPS + 2 = 12 frames: one Began, ten Moved and one Ended.
	/// </summary>
	const int STEPS = 10;

	public static void Main (string[] args)
	{
		Start (args.Contains ("--lite"));
		string line;
		while ((line = Console.ReadLine ()) != null && line.Trim () != "quit")
			Execute (line);
	}

	public static void Start (bool lite)
	{
		// Reset clears the previous scene, the registrations, prefs and time, so Start can run
		// again. Registration must follow Reset because Reset also empties the scene table and
		// prefabs.
		EngineHost.Reset ();
		Application.identifier = lite ? LITE_ID : FULL_ID;
		MainScene.Register ();
		EngineHost.LoadScene ("Main");
		// This frame runs Start for the newly woken behaviours, and Settle then runs until nothing
		// is pending.
		EngineHost.Frame (FRAME);
		EngineHost.Settle (FRAME);
	}

	public static void Execute (string line)
	{
		// Only spaces separate words; runs of spaces collapse.
		string[] words = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return;
		string rest = string.Join (" ", words.Skip (1));
		// There is one entry per word after the command, and non-numbers become NaN. For example,
		// "click tile 3" gives [NaN, 3].
		float[] n = words.Skip (1).Select (w => float.TryParse (w, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray ();
		// 4 for drag and pinch, 1 for slider and wait, and -1 for no check. "wait two" fails
		// because its entry is NaN.
		int numbers = words[0] == "drag" || words[0] == "pinch" ? 4 : words[0] == "slider" || words[0] == "wait" ? 1 : -1;
		if (numbers >= 0 && (n.Length != numbers || n.Any (float.IsNaN)))
		{
			Console.WriteLine (words[0] + " takes " + numbers + " number(s)");
			return;
		}
		switch (words[0])
		{
		case "click":
			// A trailing number picks that active child of NAME (1 is the first).
			bool numbered = n.Length > 1 && !float.IsNaN (n[n.Length - 1]);
			GameObject target = Find (numbered ? string.Join (" ", words.Skip (1).SkipLast (1)) : rest);
			if (target != null && numbered)
				target = Children (target).Where (t => t.activeInHierarchy).ElementAtOrDefault ((int)n[n.Length - 1] - 1);
			if (target == null || !EngineHost.Click (target.GetComponent<Button> ()))
				Console.WriteLine ("nothing to click at " + rest);
			break;
		case "pick":
			// The file is set before the click; the picker reads it and clears it.
			NativeToolkit.ChosenFile = rest;
			EngineHost.Click (Find ("PickButton").GetComponent<Button> ());
			break;
		case "drag":
		case "pinch":
			for (int i = 0; i <= STEPS + 1; i++)
			{
				// f runs 0, 0.1 … 1 and stays at 1 for the Ended frame. For "drag 100 200 50 0", x
				// goes from 100 to 150.
				float f = Math.Min (i, STEPS) / (float)STEPS;
				TouchPhase phase = i == 0 ? TouchPhase.Began : i > STEPS ? TouchPhase.Ended : TouchPhase.Moved;
				if (words[0] == "drag")
					EngineHost.Frame (FRAME, Finger (0, n[0] + n[2] * f, n[1] + n[3] * f, phase));
				else
				{
					// The two fingers sit on one horizontal line, d / 2 either side of (X, Y),
					// while d moves from D1 to D2.
					float d = n[2] + (n[3] - n[2]) * f;
					EngineHost.Frame (FRAME, Finger (0, n[0] - d / 2, n[1], phase), Finger (1, n[0] + d / 2, n[1], phase));
				}
			}
			break;
		case "key":
			// Matching ignores case. Frame clears the pressed keys at its end, so the key is seen
			// only in the frame that follows this command.
			if (!Enum.TryParse (rest, true, out KeyCode key))
			{
				Console.WriteLine ("no key " + rest + "; keys: " + string.Join (", ", Enum.GetNames (typeof (KeyCode))));
				return;
			}
			EngineHost.PressKey (key);
			break;
		case "slider":
			Find ("OpacitySlider").GetComponent<Slider> ().value = n[0];
			break;
		case "wait":
			EngineHost.Run (n[0], FRAME);
			break;
		case "show":
			Show (Find (rest), rest);
			break;
		default:
			// Error paths return before the trailing frame, so they leave the scene untouched.
			Console.WriteLine ("unknown command " + words[0] + "; commands: click NAME [N], pick FILE, drag X Y DX DY, pinch X Y D1 D2, key K, slider V, wait S, show NAME, quit");
			return;
		}
		EngineHost.Frame (FRAME);
		EngineHost.Settle (FRAME);
	}

	public static Touch Finger (int id, float x, float y, TouchPhase phase)
	{
		return new Touch { fingerId = id, position = new Vector2 (x, y), phase = phase };
	}

	static IEnumerable<GameObject> Children (GameObject g)
	{
		return Enumerable.Range (0, g.transform.childCount).Select (i => g.transform.GetChild (i).gameObject);
	}

	static IEnumerable<GameObject> Tree (GameObject g)
	{
		// Pre-order: the object, then each child's subtree in child order.
		return new[] { g }.Concat (Children (g).SelectMany (Tree));
	}

	// The first object of the scene with that name, an active one before an inactive one.
	public static GameObject Find (string name)
	{
		// GameObject.Find gives only active roots. Matches come from the camera's tree first, then
		// the canvas's tree.
		GameObject[] found = new[] { "Main Camera", "Canvas" }.SelectMany (r => Tree (GameObject.Find (r))).Where (g => g.name == name).ToArray ();
		return found.FirstOrDefault (g => g.activeInHierarchy) ?? found.FirstOrDefault ();
	}

	// What the screen would show of the object.
	static void Show (GameObject g, string name)
	{
		if (g == null)
		{
			Console.WriteLine ("no object " + name);
			return;
		}
		List<string> s = new List<string> { g.activeInHierarchy ? "active" : "inactive", "position " + g.transform.position, "scale " + g.transform.lossyScale };
		s.Add ("size " + g.transform.rect.width + " x " + g.transform.rect.height);
		if (g.GetComponent<Graphic> () is Graphic graphic)
			s.Add ((graphic.enabled ? "shown" : "hidden") + ", colour " + graphic.color);
		if (g.GetComponent<RawImage> ()?.texture is Texture t)
			s.Add ("texture " + t.width + " x " + t.height);
		// Fill is printed only when it is below 1.
		if (g.GetComponent<Image> () is Image image && image.fillAmount < 1)
			s.Add ("fill " + image.fillAmount);
		if (g.GetComponent<Text> () is Text text)
			s.Add ("text \"" + text.text + "\"");
		if (g.GetComponent<Selectable> () is Selectable button)
			s.Add (button.interactable ? "interactable" : "not interactable");
		if (g.GetComponent<Slider> () is Slider slider)
			s.Add ("value " + slider.value);
		Console.WriteLine (name + ": " + string.Join (", ", s));
	}
}
