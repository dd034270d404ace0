/*
 * Unlocks one child shop button per five boss wins, refreshed each time the object is enabled.
 */
using UnityEngine;

public class BossFlippersUnlock : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void UnlockBossFlippers()
    {
        int count = 0;
        foreach (Transform child in transform)
        {
            child.GetComponent<UnityEngine.UI.Button>().interactable = false;

            // Every button is locked first, then the first wins / 5 children in hierarchy order
            // are unlocked and tagged ShopItemUnlocked; 12 wins unlocks two.
            if (count < Mathf.FloorToInt(Gameplay.instance.s_bossFightsWon / 5))
            {
                child.GetComponent<UnityEngine.UI.Button>().interactable = true;
                child.tag = "ShopItemUnlocked";
                count++;
            }
        }
    }

    public void OnEnable()
    {
        UnlockBossFlippers();
    }
}
