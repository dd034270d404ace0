/*
 * Unlocks a shop item in return for watching a rewarded ad instead of paying cherries. Buy marks
 * the ad request as a shop-item unlock and shows the ad. UnlockItemOnVideoComplete then records
 * the item's sprite name in the flipper or ball list, saves, recolours, tags and selects the item,
 * and hides this button.
 */
using UnityEngine;
using UnityEngine.UI;

public class Button_UnlockWithVideo : MonoBehaviour
{
	public GameObject	buyItem;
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
		Gameplay.instance.ua.adReward = UnityAds.AdReward.UnlockShopItem;
		Gameplay.instance.ua.ShowRewardedAd ();
	}

	/// <summary>
	/// Unlike the cherry purchase, nothing is deducted here and the cherry labels are not touched.
	/// </summary>
	public void UnlockItemOnVideoComplete ()
	{
		if (itemType == ShopSelectPin.ItemType.flipper)
		{
			Gameplay.instance.s_flippersUnlocked.Add (buyItem.GetComponent<Image> ().sprite.name);
			GameObject.Find ("ES2 Auto Save Manager").GetComponent<ES2AutoSaveManager> ().Save ();
			buyItem.GetComponent<Image> ().color = Gameplay.instance.mb.unlockedItemColor;
			buyItem.tag = "ShopItemUnlocked";
			buyItem.GetComponent<ShopSelectPin> ().SelectPin ();
			gameObject.SetActive(false);
		}
		else if (itemType == ShopSelectPin.ItemType.ball)
		{
			Gameplay.instance.s_ballsUnlocked.Add (buyItem.GetComponent<Image> ().sprite.name);
			GameObject.Find ("ES2 Auto Save Manager").GetComponent<ES2AutoSaveManager> ().Save ();
			buyItem.GetComponent<Image> ().color = Gameplay.instance.mb.unlockedItemColor;
			buyItem.tag = "ShopItemUnlocked";
			buyItem.GetComponent<ShopSelectPin> ().SelectPin ();
			gameObject.SetActive(false);
		}
	}
}
