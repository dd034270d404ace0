/*
 * Each time this object is enabled, it first colours and tags every child flipper item as locked.
 * It then switches any child whose sprite name is in the unlocked-flippers list to the unlocked
 * colour and tag.
 */
using UnityEngine;
using UnityEngine.UI;

public class CherryFlippersUnlock : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	public void OnEnable ()
	{
		SetLocks ();
	}

	public void SetLocks ()
	{
		foreach (Transform child in gameObject.transform)
		{
			child.GetComponent<Image> ().color = Gameplay.instance.mb.lockedItemColor;
			child.tag = "ShopItemLocked";
			if (Gameplay.instance.s_flippersUnlocked.Contains (child.GetComponent<Image> ().sprite.name))
			{
				child.GetComponent<Image> ().color = Gameplay.instance.mb.unlockedItemColor;
				child.tag = "ShopItemUnlocked";
			}
		}
	}
}
