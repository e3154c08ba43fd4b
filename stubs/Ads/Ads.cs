// Stand-ins for the AdMob (GoogleMobileAds) and Chartboost plug-ins (ad services): an AdMob
// interstitial shows only once loaded, a Chartboost one only once cached, and each logs what it does.
using System.Collections.Generic;
using UnityEngine;

// AdsManager imports this namespace but calls nothing of it.
namespace admob { }

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class InterstitialAd
    {
        readonly string adUnitId;
        bool loaded;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            loaded = true;
            Debug.Log("AdMob: interstitial " + adUnitId + " loaded");
        }

        public void Show()
        {
            Debug.Log(loaded ? "AdMob: showing interstitial " + adUnitId : "AdMob: interstitial not loaded yet");
            loaded = false;
        }
    }
}

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation();
    }

    public static class Chartboost
    {
        static readonly HashSet<CBLocation> cached = new HashSet<CBLocation>();

        public static void cacheInterstitial(CBLocation location)
        {
            cached.Add(location);
            Debug.Log("Chartboost: interstitial cached");
        }

        /// <summary>Showing uses the cached interstitial up.</summary>
        public static void showInterstitial(CBLocation location)
        {
            Debug.Log(cached.Remove(location) ? "Chartboost: showing interstitial" : "Chartboost: no interstitial cached");
        }
    }
}
