/*
 * Once flipper pack A is owned, tags every child of this object as an unlocked shop item and hides
 * both the buy button and a panel. The check runs when the object is enabled, and each frame while
 * the buy button is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyFlippersA : MonoBehaviour
{
	public GameObject	buyButton;
	public GameObject	panel;
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (buyButton.activeInHierarchy && Gameplay.instance.iaps.s_flipperPackA == true)
		{
			UnlockFlippers ();
		}
	}

	public void UnlockFlippers ()
	{
		foreach (Transform x in gameObject.transform)
		{
			x.GetComponent<Button> ().interactable = false;
			x.GetComponent<Button> ().interactable = true;
			x.tag = "ShopItemUnlocked";
		}
		buyButton.SetActive (false);
		panel.SetActive (false);
	}

	public void OnEnable ()
	{
		if (Gameplay.instance.iaps.s_flipperPackA)
		{
		UnlockFlippers ();
		}
	}
}
