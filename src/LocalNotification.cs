/*
 * Schedules and cancels Android notifications by getting the current Unity activity and passing
 * it, together with the caller's values, to static methods of a Java receiver class. Each method
 * creates its own Java objects on every call. The static instance is set in Start.
 */
using UnityEngine;

public class LocalNotification : MonoBehaviour {
	

	public static LocalNotification instance;

	public string gameName;
	public string descriptionText;
	// Use this for initialization
	void Start () {
		// Each component that runs Start overwrites this, so the last one to start is the shared
		// instance.
		instance = this;
	}

	public void SetNotification(int ID, string title, string description, int delayInMinutes)
	{
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject unityObject = new AndroidJavaObject("com.myawesomenotifications.AlarmReceiver");
		// Arguments are sent in this order (int, string, string, int, activity), and the Java
		// method's signature must match or the call fails at runtime.
		unityObject.CallStatic ("setNotification", ID, title, description, delayInMinutes, activity);
	}

	public void SetNotificationWithRepeat()
	{
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject unityObject = new AndroidJavaObject("com.myawesomenotifications.AlarmReceiver");
		// Takes no parameters; the text comes from the inspector fields gameName and
		// descriptionText.
		unityObject.CallStatic ("setNotificationWithThreeDayRepetition", gameName, descriptionText, activity);
	}

	public void CancelNotifications(int ID)
	{
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject unityObject = new AndroidJavaObject("com.myawesomenotifications.AlarmReceiver");
		unityObject.CallStatic ("CancelNotification", ID, activity);
		// The badge call is a separate second call, made after the cancel call for the given ID.
		unityObject.CallStatic ("cancelBadge", activity);
	}
}
