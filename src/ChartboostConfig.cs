/*
 * A lazily created singleton that forwards a Chartboost app id and signature to a Java bridge
 * object fetched from the named bridge class.
 */
using UnityEngine;

public class ChartboostConfig {

	private static readonly string AndroidBridge = "com.supersonic.unity.androidbridge.AndroidBridge";

	private static ChartboostConfig mInstance;
	private static AndroidJavaObject _androidBridge;

	public static ChartboostConfig Instance {
		get {
			if (mInstance == null) {
				mInstance = new ChartboostConfig ();
			}

			return mInstance;
		}
	}

	public ChartboostConfig() {

		// The class handle is disposed after the call, while the bridge object is kept in a static
		// field that every instance shares.
		using (AndroidJavaClass classAndroidBridge = new AndroidJavaClass(AndroidBridge)) {
			_androidBridge = classAndroidBridge.CallStatic<AndroidJavaObject>("getInstance");
		}
	}

	public void setAppId(string appId)
	{
		_androidBridge.Call("setChartboostAppId", appId);
	}

	public void setAppSignature(string appSignature)
	{
		_androidBridge.Call("setChartboostAppSignature", appSignature);
	}
}
