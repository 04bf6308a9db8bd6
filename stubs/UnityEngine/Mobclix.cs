// Stand-in for the Mobclix ad plugin: no ad network here, it prints what it is asked to do.
using System;

public enum MobclixAndroidAd { smallBanner, mediumBanner }

public enum MobclixAdPlacement { top, bottom }

public static class MobclixAndroid {
	public static void getAd() => Console.WriteLine("Mobclix: getAd");

	public static void createBanner(MobclixAndroidAd ad, MobclixAdPlacement placement) => Console.WriteLine("Mobclix: " + ad + " at " + placement);
}
