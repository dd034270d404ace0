using UnityEngine;

public class CherryAnimText : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Rises one unit while fading out, both over 0.7 seconds.
		iTween.MoveAdd(gameObject, new Vector3(0, 1, 0), 0.7f);
		iTween.FadeTo (gameObject, 0, 0.7f);
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

}
