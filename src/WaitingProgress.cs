/*
 * Stores the last progress value it receives, starting at zero, unclamped.
 */
using UnityEngine;

public class WaitingProgress : MonoBehaviour {
	public float progress = 0.0f;

	public virtual void SetProgress (float value) {
		progress = value;
	}
}
