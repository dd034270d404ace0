/*
 * Handles a tap on a shop item, either a flipper or a ball. It moves the one shared selection
 * marker onto this item. If the item is tagged unlocked, it equips the item: the sprite's list
 * index is saved to PlayerPrefs and copied into Gameplay and the preview sprites. Otherwise it
 * shows either the coin buy button or the watch-video button and points that button at this item.
 * Flippers and balls follow the same steps but use a different marker prefab, sprite list, prefs
 * key and price. The item sound plays when an item is equipped and the tap sound plays otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using FMOD.Studio;

public class ShopSelectPin : MonoBehaviour
{
    //AUDIO
    [Header("Audio UI Item Sound")][EventRefAttribute]
    [SerializeField]
    internal string m_soundUI_Item;
    [SerializeField]
    internal FMOD.Studio.EventInstance m_eventUI_Item;

    //AUDIO
    [Header("Audio UI Tap Sound")][EventRefAttribute]
    [SerializeField]
    internal string m_soundUI_Tap;

    //AUDIO
    [SerializeField]
    internal FMOD.Studio.EventInstance m_eventUI_Tap;

    /// <summary>
    /// The item type chooses the sprite list, the PlayerPrefs key, the marker prefab and the price
    /// used by SelectPin.
    /// </summary>
    public enum ItemType { flipper, ball }
    public ItemType itemType;
    /// <summary>
    /// For a locked item, true offers the watch-video unlock button and false offers the coin buy
    /// button.
    /// </summary>
    public bool watchVideo;

    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Expects Gameplay.instance and its mb to exist and this object's Image sprite name to match
    /// an entry in the chosen sprite list, because the list index is found by sprite name.
    /// </summary>
    public void SelectPin()
    {
        // Only one marker exists at a time, so the marker from the previous selection is destroyed
        // before a new one is made.
        if (Gameplay.instance.mb.selectionBoxInstance)
        {
            Destroy(Gameplay.instance.mb.selectionBoxInstance);
        }

        if (itemType == ItemType.flipper)
        {
            Gameplay.instance.mb.selectionBoxInstance = Instantiate(Gameplay.instance.mb.selectionBox, transform.position, Quaternion.identity);
            // After reparenting, local position is zeroed and scale reset to one so the marker
            // sits centred on the item whatever the parent's scale.
            Gameplay.instance.mb.selectionBoxInstance.transform.SetParent(transform);
            Gameplay.instance.mb.selectionBoxInstance.transform.localPosition = Vector3.zero;
            Gameplay.instance.mb.selectionBoxInstance.transform.localScale = Vector3.one;

            if (watchVideo)
            {
                // In video mode the coin buy button is always hidden, whatever the lock state.
                Gameplay.instance.mb.buttonBuy.SetActive(false);

                // The tag is set by SetLocks in VideoUnlockFlippers or by UnlockStageFlippers,
                // whichever panel holds this item.
                if (CompareTag("ShopItemUnlocked"))
                {
                    Gameplay.instance.mb.buttonUnlockWithVideo.SetActive(false);

                    // The index is matched by sprite name, and that index, not the name, is what
                    // gets persisted under "SelectedPin".
                    int index = Gameplay.instance.pinSpriteList.FindIndex(x => x.name == GetComponent<Image>().sprite.name);

                    PlayerPrefs.SetInt("SelectedPin", index);
                    Gameplay.instance.s_selectedPinSprite = index;
                    Gameplay.instance.shopPinSprite.sprite = Gameplay.instance.pinSpriteList[index];
                    // Flippers update both the shop preview and the menu sprite so the choice
                    // shows in both places.
                    Gameplay.instance.menuPinSprite.sprite = Gameplay.instance.pinSpriteList[index];

           			AUDIO_PlayOneShot(m_eventUI_Item, m_soundUI_Item);
                }
               	else
                {
           			AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);

                    Gameplay.instance.mb.buttonUnlockWithVideo.SetActive(true);
                    // The unlock button receives this item and its type so that finishing the
                    // video unlocks this exact item.
                    Gameplay.instance.mb.buttonUnlockWithVideo.GetComponent<Button_UnlockWithVideo>().buyItem = gameObject;
                    Gameplay.instance.mb.buttonUnlockWithVideo.GetComponent<Button_UnlockWithVideo>().itemType = ItemType.flipper;
                }
            }
            else
            {
                // In coin mode the video button is always hidden.
                Gameplay.instance.mb.buttonUnlockWithVideo.SetActive(false);
                if (CompareTag("ShopItemUnlocked"))
                {
                    Gameplay.instance.mb.buttonBuy.SetActive(false);

                    int index = Gameplay.instance.pinSpriteList.FindIndex(x => x.name == GetComponent<Image>().sprite.name);

                    PlayerPrefs.SetInt("SelectedPin", index);
                    Gameplay.instance.s_selectedPinSprite = index;
                    Gameplay.instance.shopPinSprite.sprite = Gameplay.instance.pinSpriteList[index];
                    Gameplay.instance.menuPinSprite.sprite = Gameplay.instance.pinSpriteList[index];

                    AUDIO_PlayOneShot(m_eventUI_Item, m_soundUI_Item);
                }
                else
                {
                	AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);

                    Gameplay.instance.mb.buttonBuy.SetActive(true);
                    // The shown text and the price field are both set to 250 and must be changed
                    // together.
                    Gameplay.instance.mb.buttonBuy.GetComponentInChildren<Text>().text = "250";
                    Gameplay.instance.mb.buttonBuy.GetComponent<Button_ItemBuy>().buyItem = gameObject;
                    Gameplay.instance.mb.buttonBuy.GetComponent<Button_ItemBuy>().itemType = ItemType.flipper;
                    Gameplay.instance.mb.buttonBuy.GetComponent<Button_ItemBuy>().price = 250;
                }
            }
        }
        else if (itemType == ItemType.ball)
        {
            // The circle marker goes into the same selectionBoxInstance field, so the destroy at
            // the top also clears it whichever kind of item was selected last.
            Gameplay.instance.mb.selectionBoxInstance = Instantiate(Gameplay.instance.mb.selectionCircle, transform.position, Quaternion.identity);
            Gameplay.instance.mb.selectionBoxInstance.transform.SetParent(transform);
            Gameplay.instance.mb.selectionBoxInstance.transform.localPosition = Vector3.zero;
            Gameplay.instance.mb.selectionBoxInstance.transform.localScale = Vector3.one;

            if (watchVideo)
            {
                Gameplay.instance.mb.buttonBuy.SetActive(false);

                if (CompareTag("ShopItemUnlocked"))
                {
                    int index = Gameplay.instance.ballSpriteList.FindIndex(x => x.name == GetComponent<Image>().sprite.name);

                    PlayerPrefs.SetInt("SelectedBall", index);
                    Gameplay.instance.s_selectedBallSprite = index;
                    // Only the shop ball preview is updated here, unlike flippers, which also
                    // update the menu sprite.
                    Gameplay.instance.shopBallSprite.sprite = Gameplay.instance.ballSpriteList[index];

                    Gameplay.instance.mb.buttonUnlockWithVideo.SetActive(false);

           			AUDIO_PlayOneShot(m_eventUI_Item, m_soundUI_Item);
                }
                else
                {
           			AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);

                    Gameplay.instance.mb.buttonUnlockWithVideo.SetActive(true);
                    Gameplay.instance.mb.buttonUnlockWithVideo.GetComponent<Button_UnlockWithVideo>().buyItem = gameObject;
                    Gameplay.instance.mb.buttonUnlockWithVideo.GetComponent<Button_UnlockWithVideo>().itemType = ItemType.ball;
                }
            }
            else
            {
                Gameplay.instance.mb.buttonUnlockWithVideo.SetActive(false);

                if (CompareTag("ShopItemUnlocked"))
                {
                    int index = Gameplay.instance.ballSpriteList.FindIndex(x => x.name == GetComponent<Image>().sprite.name);

                    PlayerPrefs.SetInt("SelectedBall", index);
                    Gameplay.instance.s_selectedBallSprite = index;
                    Gameplay.instance.shopBallSprite.sprite = Gameplay.instance.ballSpriteList[index];
                    Gameplay.instance.mb.buttonBuy.SetActive(false);
                    AUDIO_PlayOneShot(m_eventUI_Item, m_soundUI_Item);

                }
                else
                {
            			AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);

                    Gameplay.instance.mb.buttonBuy.SetActive(true);
                    // The shown text and the price field are both set to 500 and must be changed
                    // together.
                    Gameplay.instance.mb.buttonBuy.GetComponentInChildren<Text>().text = "500";
                    Gameplay.instance.mb.buttonBuy.GetComponent<Button_ItemBuy>().buyItem = gameObject;
                    Gameplay.instance.mb.buttonBuy.GetComponent<Button_ItemBuy>().itemType = ItemType.ball;
                    Gameplay.instance.mb.buttonBuy.GetComponent<Button_ItemBuy>().price = 500;
                }
            }
        }
    }
    
    /// <summary>
    /// Creates a new instance from the event path, places it at this object, starts it and releases
    /// it at once, so FMOD frees it when playback ends. An empty path logs a warning instead.
    /// </summary>
    private void AUDIO_PlayOneShot(EventInstance audioEvent, string audioName)
    {
        if (audioName.Length > 0)
        {
            audioEvent = RuntimeManager.CreateInstance(audioName);
            audioEvent.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            audioEvent.start();
            audioEvent.release();
        }
        else
        {
            Debug.LogWarning("AUDIO: Missing audio event!", this);
        }
    }
}
