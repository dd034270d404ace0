/*
 * Spends cherries to unlock one shop item, either a flipper or a ball. If the count covers the
 * price, it deducts the price and updates both cherry labels. It then records the item's sprite
 * name in the matching unlocked list, saves through the ES2 auto-save object, recolours, tags and
 * selects the item, and hides this button.
 */
using UnityEngine;
using UnityEngine.UI;

public class Button_ItemBuy : MonoBehaviour
{
	public GameObject	buyItem;
	public int			price;
	public ShopSelectPin.ItemType	itemType;
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{

	}

	public void Buy ()
	{
		// If there are too few cherries, or the item type is neither flipper nor ball, nothing
		// changes.
		if (Gameplay.instance.s_currCherryCount >= price)
		{
			if (itemType == ShopSelectPin.ItemType.flipper)
			{
				Gameplay.instance.s_currCherryCount -= price;
				Gameplay.instance.cherryMenuText.text = Gameplay.instance.s_currCherryCount.ToString ();
				Gameplay.instance.cherryShopText.text = Gameplay.instance.s_currCherryCount.ToString ();
				// The sprite name is the key that the lock scripts look up when they recolour shop
				// items.
				Gameplay.instance.s_flippersUnlocked.Add (buyItem.GetComponent<Image> ().sprite.name);
				GameObject.Find ("ES2 Auto Save Manager").GetComponent<ES2AutoSaveManager> ().Save ();
				buyItem.GetComponent<Image> ().color = Gameplay.instance.mb.unlockedItemColor;
				buyItem.tag = "ShopItemUnlocked";
				buyItem.GetComponent<ShopSelectPin> ().SelectPin ();
                gameObject.SetActive(false);
			}
			else if (itemType == ShopSelectPin.ItemType.ball)
			{
				Gameplay.instance.s_currCherryCount -= price;
				Gameplay.instance.cherryMenuText.text = Gameplay.instance.s_currCherryCount.ToString ();
				Gameplay.instance.cherryShopText.text = Gameplay.instance.s_currCherryCount.ToString ();
				Gameplay.instance.s_ballsUnlocked.Add (buyItem.GetComponent<Image> ().sprite.name);
				GameObject.Find ("ES2 Auto Save Manager").GetComponent<ES2AutoSaveManager> ().Save ();
				buyItem.GetComponent<Image> ().color = Gameplay.instance.mb.unlockedItemColor;
				buyItem.tag = "ShopItemUnlocked";
				buyItem.GetComponent<ShopSelectPin> ().SelectPin ();
                gameObject.SetActive(false);
			}
		}
	}

}
