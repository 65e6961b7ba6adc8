// Stand-in for Facebook's Audience Network SDK (AudienceNetwork, AudienceNetwork.Utility): an
// interstitial loads at once and showing it is recorded ("ad: ..."); IAdUtilityBridge is the
// interface the game's AdUtilityBridge implements.
using System;
using UnityEngine;

namespace AudienceNetwork
{
    public delegate void InterstitialAdCallback();
    public delegate void InterstitialAdErrorCallback(string error);

    public sealed class InterstitialAd : IDisposable
    {
        private bool m_loaded;
        private bool m_disposed;

        public InterstitialAd(string placementId) { }

        public InterstitialAdCallback InterstitialAdDidLoad { get; set; }
        public InterstitialAdCallback InterstitialAdWillLogImpression { get; set; }
        public InterstitialAdCallback InterstitialAdDidClick { get; set; }
        public InterstitialAdErrorCallback InterstitialAdDidFailWithError { get; set; }

        /// <summary>The real SDK routes callbacks through this object's thread; here they run at once.</summary>
        public void Register(GameObject gameObject) { }

        public void LoadAd()
        {
            if (m_disposed)
            {
                if (InterstitialAdDidFailWithError != null) InterstitialAdDidFailWithError("ad disposed");
                return;
            }
            m_loaded = true;
            EngineHost.Record("ad", "interstitial loaded");
            if (InterstitialAdDidLoad != null) InterstitialAdDidLoad();
        }

        public bool Show()
        {
            if (!m_loaded || m_disposed) return false;
            m_loaded = false;
            EngineHost.Record("ad", "interstitial shown");
            if (InterstitialAdWillLogImpression != null) InterstitialAdWillLogImpression();
            return true;
        }

        public void Dispose()
        {
            m_disposed = true;
            m_loaded = false;
        }
    }
}

namespace AudienceNetwork.Utility
{
    public interface IAdUtilityBridge
    {
        double deviceWidth();
        double deviceHeight();
        double width();
        double height();
        double convert(double deviceSize);
        void prepare();
    }
}
