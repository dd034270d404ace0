/*
 * Once ball pack B is owned, tags every child as an unlocked shop item and hides the buy button.
 * The check runs on enable, and each frame while that button is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyBallsB : MonoBehaviour
{
	public GameObject	buyButton;
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (buyButton.activeInHierarchy && Gameplay.instance.iaps.s_ballPackB == true)
		{
			UnlockBalls ();
		}
	}

	public void UnlockBalls ()
	{
		foreach (Transform x in gameObject.transform)
		{
			x.GetComponent<Button> ().interactable = false;
			x.GetComponent<Button> ().interactable = true;
			x.tag = "ShopItemUnlocked";
		}
		buyButton.SetActive (false);
	}

	public void OnEnable ()
	{
		if (Gameplay.instance.iaps.s_ballPackB)
		{
		UnlockBalls ();
		}
	}
}
