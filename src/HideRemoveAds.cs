/*
 * Each frame, deactivates this GameObject once Gameplay.instance.s_removeAds becomes true.
 */
using UnityEngine;

public class HideRemoveAds : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}

    void Update()
    {
        if (Gameplay.instance.s_removeAds && gameObject.activeInHierarchy)
            gameObject.SetActive(false);
    }
}
