/*
 * On Awake, builds one child UI object per sprite in icons, each with a RectTransform and an Image
 * showing that sprite, named "icon" followed by its index.
 */
using UnityEngine;
using UnityEngine.UI;

public enum RenderBillBoardType { Normal, Horizontal, Vertical }

public class IconPreview : MonoBehaviour
{
    public Sprite[] icons;
    /// <summary>
    /// After Awake this holds only the last child created.
    /// </summary>
    GameObject icon;

    void Awake()
    {
        for (int i = 0; i < icons.Length; i++)
        {
            icon = new GameObject("icon" + i);
            icon.transform.SetParent(gameObject.transform);
            icon.AddComponent<RectTransform>();
            icon.AddComponent<Image>();
            icon.GetComponent<Image>().sprite = icons[i];
        }
    }
    
    // Update is called once per frame
    void Update()
    {

    }
}
