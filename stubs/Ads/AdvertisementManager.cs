// Stand-in for the game's ad service: no ads here, it only reports through Debug.Log which interstitial it would show.
using UnityEngine;

public class AdvertisementManager : MonoBehaviour {
    public static AdvertisementManager instance;

    void Awake() {
        instance = this;
    }

    public void ShowFlashInterstitial() {
        Debug.Log("Ad: flash interstitial");
    }

    public void ShowEndEpisodeInterstitial() {
        Debug.Log("Ad: end of episode interstitial");
    }
}
