using UnityEngine;

public class ScreenScale : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Forces a fixed width-to-height ratio of 0.6 on the main camera, whatever the screen
		// size.
		Camera.main.aspect = 0.6f;	
	}
}
