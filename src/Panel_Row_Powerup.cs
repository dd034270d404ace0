using UnityEngine;
using UnityEngine.UI;

public class Panel_Row_Powerup : MonoBehaviour
{
    public int unlockOnBossWinCount;
    public Image lockButton;
    public Sprite unlockedSprite;
    public Color unlockedColor;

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
        RefreshLocks();
    }

    /// <summary>
    /// This only ever switches to the unlocked look and never reverts it. A row unlocks once boss
    /// wins reach its threshold or the unlock purchase is owned.
    /// </summary>
    public void RefreshLocks()
    {
        if(Gameplay.instance.s_bossFightsWon >= unlockOnBossWinCount || Gameplay.instance.iaps.s_unlockPowerups == true)
        {
            lockButton.sprite = unlockedSprite;
            lockButton.color = unlockedColor;
        }
    }
}
