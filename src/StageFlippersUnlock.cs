/*
 * On each enable, makes the first N child buttons interactable and tags them unlocked, where N is
 * the saved highest level divided by three; every other child is made non-interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class StageFlippersUnlock : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void UnlockStageFlippers()
    {
        int unlockIndex = 0;

        foreach (Transform flippers in transform)
        {
            flippers.GetComponent<Button>().interactable = false;

            // Integer division happens first, so HighestLevel 10 gives 3 and the default of 1
            // gives 0. Children past N keep the tag they already had.
            if (unlockIndex < Mathf.FloorToInt(PlayerPrefs.GetInt("HighestLevel", 1) / 3))
            {
                flippers.GetComponent<Button>().interactable = true;
                flippers.tag = "ShopItemUnlocked";
                unlockIndex++;
            }
        }
    }

    public void OnEnable()
    {
        UnlockStageFlippers();
    }
}
