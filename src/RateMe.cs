/*
 * Handles menu buttons that open store pages, share a store link through Android's share sheet,
 * and open the privacy and licence links. Start caches the app identifier and company name, so the
 * store handlers rely on Start having run first. The Store setting chooses which URL is built.
 * With App_Store, the rate and more-apps handlers open nothing, and the share text is empty.
 */
using UnityEngine;

public class RateMe : MonoBehaviour {
    public static RateMe instance;

    [Header ("Privacy Policy Link")]
    public string privacyPolicy;
    public SelectStore Store;

    public enum SelectStore
    {
        Google_Play, Amazon_Store, App_Store
    };

    public string licenceLink;

    string bundleIdentifier, emailSubject, channelName;

    void Awake()
    {
        // Set in Awake so other scripts can reach it from their own Start.
        instance = this;
    }
    // Use this for initialization
    void Start () {
	  bundleIdentifier = Application.identifier;
      // The company name is used as the developer id on the Google Play developer page.
      channelName = Application.companyName;
    }

    // Rate
    public void OnButton_Rate()
    {
        // With App_Store neither branch matches, so nothing is opened.
        if (Store == SelectStore.Google_Play)
            Application.OpenURL("https://play.google.com/store/apps/details?id=" + bundleIdentifier);
        else if (Store == SelectStore.Amazon_Store)
            Application.OpenURL("http://www.amazon.com/gp/mas/dl/android?p=" + bundleIdentifier);

    }

    // More Apps
    public void OnButton_MoreApps()
    {
        // Spaces become '+' for the query string, for example 'My Studio' becomes 'My+Studio'. The
        // result is stored back, so later presses reuse the replaced name.
        channelName = channelName.Replace(" ", "+");
        if (Store == SelectStore.Google_Play)
            Application.OpenURL("https://play.google.com/store/apps/developer?id=" + channelName);
        else if (Store == SelectStore.Amazon_Store)
            Application.OpenURL("http://www.amazon.com/gp/mas/dl/android?p=" + bundleIdentifier + "&showAll=1");
    }

    // Share
    public void OnButton_Share()
    {
        string storeLink = string.Empty;
        // With App_Store the link stays empty, so the shared text is blank.
        if (Store == SelectStore.Google_Play)
            storeLink = "https://play.google.com/store/apps/details?id=" + bundleIdentifier;
        else if (Store == SelectStore.Amazon_Store)
            storeLink = "http://www.amazon.com/gp/mas/dl/android?p=" + bundleIdentifier;

        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        // setType and putExtra return the intent itself, which is why each call asks for an
        // AndroidJavaObject result.
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("setType", "text/plain");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), Application.productName);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), storeLink);
        // Wraps the send intent in a chooser titled with the product name, so the user picks the
        // target app.
        AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, Application.productName);
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", jChooser);
    }

    public void PrivacyPolicy()
    {
        Application.OpenURL(privacyPolicy);
    }

    public void CustomLinkLicence()
    {
        Application.OpenURL(licenceLink);
    }
}
