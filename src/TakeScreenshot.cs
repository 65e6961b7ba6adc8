using UnityEngine;

public class TakeScreenshot : MonoBehaviour {

	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	    if(Input.GetKeyDown(KeyCode.B))
        {
            // The last argument renders the capture at four times screen resolution.
            Application.CaptureScreenshot("/Users/devuser/Desktop/STSscreens/shot" + Time.time.ToString() + ".png", 4);
            print("Screenshotted!");
        }
	}
}
