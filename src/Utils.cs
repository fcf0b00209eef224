using UnityEngine;

public class Utils {
	/// <summary>
	/// A random index into probs, each index weighted by its value.
	/// </summary>
	public static float Choose(params float[] probs){
		float total = 0;
		foreach (float prob in probs) {
			total += prob;
		}
		float point = Random.value * total;
		for (int i = 0; i < probs.Length; i++) {
			if (point < probs[i]) {
				return i;
			}
			point -= probs[i];
		}
		return probs.Length - 1;
	}
}
