// Stand-in for the iTween animation plugin: no animation, each call sets its end value at once.
using System.Collections;
using UnityEngine;

public class iTween {
	public enum EaseType {
		linear
	}

	public static Hashtable Hash(params object[] args){
		var hash = new Hashtable();
		for (int i = 0; i < args.Length; i += 2)
			hash[args[i]] = args[i + 1];
		return hash;
	}

	public static void MoveTo(GameObject target, Hashtable args){
		target.transform.position = (Vector3)args["position"];
	}

	public static void MoveTo(GameObject target, Vector3 position, float time){
		target.transform.position = position;
	}

	public static void ScaleTo(GameObject target, Hashtable args){
		target.transform.localScale = new Vector3((float)args["x"], (float)args["y"], target.transform.localScale.z);
	}

	// Scales from the given size back to the current one, which is its end value.
	public static void ScaleFrom(GameObject target, Hashtable args){
	}
}
