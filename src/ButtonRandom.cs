using System.Collections.Generic;
using UnityEngine;

public class ButtonRandom : MonoBehaviour
{
	public List<GameObject> randomButton;
	// Use this for initialization
	void Start ()
	{
		// All buttons start hidden, so exactly one is shown.
		foreach(GameObject x in randomButton)
		{
			x.SetActive (false);
		}
		// With ads removed, the exclusive upper bound skips the last list entry; otherwise any
		// entry can appear.
		if (Gameplay.instance.s_removeAds)
		randomButton [UnityEngine.Random.Range(0, randomButton.Count-1)].SetActive (true);
		else
		randomButton [UnityEngine.Random.Range(0, randomButton.Count)].SetActive (true);
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
