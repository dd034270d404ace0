using UnityEngine;

/// <summary>
/// Shrinks this object uniformly when the screen is narrower than the reference aspect ratio. It
/// never enlarges it.
/// </summary>
public class UIScaler : MonoBehaviour
{
    public Vector2 ReferenceResolution = new Vector2(1920, 1080);
    public Vector3 iniScale;

    // Start is called before the first frame update
    void Start()
    {
        // The starting scale is captured once so the per-frame scaling does not compound.
        iniScale = transform.localScale;
    }

    // Update is called once per frame
    void Update()
    {
        //Get the aspect ratio of your target so you can safely grow
        float targetaspect = ReferenceResolution.x / ReferenceResolution.y;
         
        //get the screen's current aspect ratio
        float windowaspect = (float)Screen.width / (float)Screen.height;
 
        // If your window is narrower than the target 
        if (windowaspect < targetaspect)
        {
            // Scalefactor is the Screen vs Target difference Uniformly resized to Screen size.
            transform.localScale = iniScale * (windowaspect / targetaspect);
        }
        else
        {
            // For example, the 1920x1080 reference is about 1.78. A 4:3 screen is about 1.33,
            // which gives a scale of 0.75. Wider screens keep the starting scale.
            transform.localScale = iniScale;
        }
    }
}
