// Stand-in for the Heyzap ad service (not its code): no ads are fetched or shown here, each call
// prints what the ad would do.
using System;
using UnityEngine;

namespace Heyzap
{
	public static class HeyzapAds
	{
		public const int FLAG_NO_OPTIONS = 0;

		public static void Start (string publisherId, int flags)
		{
			Console.WriteLine ("Ads: started for publisher " + publisherId);
		}
	}

	public static class HZVideoAd
	{
		static bool _fetched;

		public static void Fetch ()
		{
			_fetched = true;
		}

		public static bool IsAvailable ()
		{
			return _fetched;
		}

		public static void Show ()
		{
			_fetched = false;
			Console.WriteLine ("Ads: video ad shown");
		}
	}

	public static class HZInterstitialAd
	{
		public static void Show ()
		{
			Console.WriteLine ("Ads: interstitial ad shown");
		}
	}

	public class HZBannerShowOptions
	{
		public const string POSITION_BOTTOM = "bottom";
		public string Position;
	}

	// The banner is the standard 320 x 50 one.
	public static class HZBannerAd
	{
		public delegate void AdDisplayListener (string adState, string adTag);

		static AdDisplayListener _listener;
		static bool _shown;

		public static void SetDisplayListener (AdDisplayListener listener)
		{
			_listener = listener;
		}

		public static void ShowWithOptions (HZBannerShowOptions options)
		{
			_shown = true;
			Console.WriteLine ("Ads: banner shown at the " + options.Position);
			_listener?.Invoke ("loaded", "banner");
		}

		public static void Destroy ()
		{
			_shown = false;
		}

		public static void GetCurrentBannerDimensions (ref Rect banner)
		{
			banner = _shown ? new Rect (0, 0, 320, 50) : new Rect ();
		}
	}
}
