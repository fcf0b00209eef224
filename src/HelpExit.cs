using UnityEngine;

/// <summary>
/// Empty behaviour; it adds nothing to the object it is attached to.
/// </summary>
public class HelpExit : MonoBehaviour {
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
