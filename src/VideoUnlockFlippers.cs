/*
 * Each time the flipper shop panel is enabled, marks every child item as locked and then as
 * unlocked again if its sprite name is among the unlocked flippers or ads are removed.
 */
using UnityEngine;
using UnityEngine.UI;

public class VideoUnlockFlippers : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnEnable()
    {
        SetLocks();
    }

    public void SetLocks()
    {
        foreach (Transform item in transform)
        {
            // Resetting every item first means items no longer in the unlocked list fall back to
            // locked on each enable.
            item.GetComponent<Image>().color = Gameplay.instance.mb.lockedItemColor;
            item.tag = "ShopItemLocked";

            if (Gameplay.instance.s_flippersUnlocked.Contains(item.GetComponent<Image>().sprite.name) || Gameplay.instance.s_removeAds)
            {
                item.GetComponent<Image>().color = Gameplay.instance.mb.unlockedItemColor;
                item.tag = "ShopItemUnlocked";
            }
        }
    }
}
