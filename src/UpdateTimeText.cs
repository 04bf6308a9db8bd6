/*
 * Keeps the last time string given to SetUpdateTime, empty at first.
 */
using UnityEngine;

public class UpdateTimeText : MonoBehaviour {
	public string text = "";

	public virtual void SetUpdateTime (string time) {
		text = time;
	}
}
