using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On release, this snaps the scrollbar to one of steps evenly spaced positions. steps must be at
/// least 2.
/// </summary>
public class ScrollSnap : MonoBehaviour
{
    public Scrollbar scrollBar;
    public int steps = 1;
    public float snapTime = 0.2f;

    private float vel = 0;
    private float smoothValue = 0;
    private float finalValue = 0;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            // Any running snap tween is removed, so two tweens never drive the value at once.
            if (GetComponent<iTween>())
            {
                Destroy(GetComponent<iTween>());
            }
            smoothValue = scrollBar.value;
            // The bar moves one step beyond the nearest step, in the direction of the offset. For
            // example, with 5 steps and value 0.55, the nearest step is 0.5, so the target is
            // 0.75. A value sitting exactly on a step targets that step.
            if (smoothValue > 1f / (steps - 1) * Mathf.RoundToInt(smoothValue * (steps - 1)))
            {
                finalValue = (Mathf.RoundToInt(smoothValue * (steps - 1)) + 1) / ((float)steps - 1);

            }
            else if (smoothValue < 1f / (steps - 1) * Mathf.RoundToInt(smoothValue * (steps - 1)))
            {
                finalValue = (Mathf.RoundToInt(smoothValue * (steps - 1)) - 1) / ((float)steps - 1);
            }
            else
            {
                finalValue = smoothValue;
            }
            // ignoretimescale lets the snap run while the game is paused.
            iTween.ValueTo(gameObject, iTween.Hash("from", (smoothValue), "to", (finalValue), "time", snapTime, "onupdatetarget", gameObject, "onupdate", "SmoothValue", "easetype", iTween.EaseType.easeOutQuad, "ignoretimescale", true));
            }
    }

    public void SmoothValue(float value)
    {
        scrollBar.value = value;
    }
}
