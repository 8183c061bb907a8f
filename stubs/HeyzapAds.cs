// Stand-in for the Heyzap ad SDK: the ad service is not rebuilt. Start prints one line; no ad is shown.
using System;

namespace Heyzap
{
	public static class HeyzapAds
	{
		public const int FLAG_NO_OPTIONS = 0;

		public static void Start(string publisherId, int options) => Console.WriteLine("[ads] started; this stand-in shows no ad");
	}
}
