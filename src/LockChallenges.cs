/*
 * Whenever this object is enabled, it sets the lock state of each child challenge button.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockChallenges : MonoBehaviour {

    // Use this for initialization
    void Start () {
        
    }

    public void OnEnable()
    {
        LockChallengesFunction();
    }

    // Update is called once per frame
    void Update () {
        
    }

    public void LockChallengesFunction()
    {
        // Each child is first reset to visible and interactable, so a rerun after progress changes
        // starts from a clean state.
        foreach (Transform child in transform)
        {
            child.Find("Image").GetComponent<Image>().CrossFadeAlpha(1f, 0.0001f, true);
            child.GetComponentInChildren<Text>().CrossFadeAlpha(1f, 0.0001f, true);
            child.GetComponent<Button>().interactable = true;
            // The child text must parse as an integer. Challenges up to one past the highest
            // completed are unlocked: with s_highChallengeCompleted at 3, buttons 1 to 4 hide
            // their Image, while 5 onward hide their text and are disabled.
            if (int.Parse(child.GetComponentInChildren<Text>().text) <= Gameplay.instance.s_highChallengeCompleted + 1)
            {
                child.Find("Image").GetComponent<Image>().CrossFadeAlpha(0f, 0.0001f, true);
            }
            else
            {
                child.GetComponentInChildren<Text>().CrossFadeAlpha(0f, 0.0001f, true);
                child.GetComponent<Button>().interactable = false;
            }
            
        }
    }

}
