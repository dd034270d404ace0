/*
 * Highlights one dot in a row of child Images to mark which tab a scrollbar is showing; it listens
 * to the scrollbar and recolours on every change.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UITabCounter : MonoBehaviour
{
    public Scrollbar scrollBar;
    public Color activeColor;
    public Color inActiveColor;

    public List<Image> tabCounterList;

    private int currTab = 0;

    // Start is called before the first frame update
    void Start()
    {
        tabCounterList = GetComponentsInChildren<Image>().ToList();
        ScrollBarValueChanged(0f);
        scrollBar.onValueChanged.AddListener(ScrollBarValueChanged);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ScrollBarValueChanged(float value)
    {
        foreach (Image tab in tabCounterList)
        {
            tab.color = inActiveColor;
        }

        // The scrollbar's 0 to 1 value maps onto the dot indices; with 5 dots, 0.6 gives 0.6 × 4 =
        // 2.4, which rounds to dot 2.
        currTab = Mathf.RoundToInt(value * (tabCounterList.Count - 1));

        // Clamps the index in case the value exceeds 1 and rounding goes past the last dot.
        if (currTab >= tabCounterList.Count)
        {
            currTab = tabCounterList.Count - 1;
        }

        tabCounterList[currTab].color = activeColor;
    }
}
