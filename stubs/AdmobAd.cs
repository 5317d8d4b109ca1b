// A plain stand-in of the AdMob plugin: no ads and no network. It prints a line where an
// interstitial would show.
using System;

public class AdmobAd
{
	static AdmobAd instance;

	public static AdmobAd Instance () => instance ??= new AdmobAd ();

	public void Init (string adUnitId) { }

	public void LoadInterstitialAd () { }

	public void ShowInterstitialAd () => Console.WriteLine ("interstitial ad");
}
