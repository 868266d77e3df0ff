/*
 * Registers this object's MeshRenderer as the GameManager's gallery panel when enabled.
 */
using UnityEngine;

public class GalleryIdentity : MonoBehaviour {

	void OnEnable ()
    {
        if (GameManager.singleton != null)
            GameManager.singleton.PanelGallery = gameObject.GetComponent<MeshRenderer>();
	}
}
