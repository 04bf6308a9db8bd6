/*
 * Holds the last texture handed to it, null until SetTexture runs.
 */
using UnityEngine;

public class MapTexture : MonoBehaviour {
	public Texture2D texture = null;

	public virtual void SetTexture (Texture2D tex) {
		texture = tex;
	}
}
