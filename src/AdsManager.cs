using UnityEngine;
using admob;
using GoogleMobileAds.Api;
using ChartboostSDK;

public class AdsManager : MonoBehaviour {
	private static AdsManager instance;
	private AdsManager(){
	}
	private static InterstitialAd interstitial;
 
void Awake() {
	instance = this;
	RequestAdmobInterstitial();
	}
public void RequestAdmobInterstitial(){
	string adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/NNNNNNNNNN" ;// live Adunit
	Debug.Log ("interstitial admob ad");
	interstitial = new InterstitialAd (adUnitId);
	
	// Create an empty ad request.
	AdRequest request = new AdRequest.Builder().Build();
	
	// Load the interstitial with the request.
	interstitial.LoadAd(request);
	//cacheInterstitial 
	// Every AdMob request also caches a Chartboost interstitial, so both networks have an ad
	// loading from Awake on.
	Chartboost.cacheInterstitial(CBLocation.Default);
		
}

         //Admob show Interstitial Ad
	public void showAdmobAds()
	{
		Debug.Log ("jordan show admob adds");
		// Show must run before the request below, which replaces the static interstitial with a
		// new ad that is still loading.
		interstitial.Show();
		RequestAdmobInterstitial();
		
	}  
	//Chart boost show ads
	
	   public void ShowChartboostInterstitialAd()
	   {
		Debug.Log ("jordan show chartboost adds");
		CBLocation _currentLocation = CBLocation.Default;
		Chartboost.showInterstitial(_currentLocation);
		//Get ready for the next interstitial:
		Chartboost.cacheInterstitial(_currentLocation);
		
	}
	
	
}
