using UnityEngine;

public class HideSpritesOnStart : MonoBehaviour {

    // Use this for initialization
    void Start()
    {
        // A zero time scale means the scene is still in the menu, so these sprites start hidden.
        if(Time.timeScale == 0f)
            gameObject.SetActive(false);
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
