using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class XPBarHide : MonoBehaviour
{
    public bool hidden = false;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

        // The bar hides once boss wins reach the fifth powerUpUnlockInts entry or power-ups are
        // unlocked, but only while time is paused.
        if (Gameplay.instance.s_bossFightsWon >= (Gameplay.instance.bs.powerUpUnlockInts[4]) || Gameplay.instance.iaps.s_unlockPowerups)
        {
            if (gameObject.activeInHierarchy && Time.timeScale == 0)
            {
                gameObject.SetActive(false);
            }
        }
    }

    public IEnumerator DisableBar()
    {
        // A realtime wait, so the delay still ends while timeScale is 0.
        yield return new WaitForSecondsRealtime(5.0f);

        gameObject.SetActive(false);
    }
}
