using UnityEngine;

public class TargetFrameRate : MonoBehaviour
{
    public static int targetFrameRate;

    // Start is called before the first frame update
    void Start()
    {
        // Requests 60 frames per second once, at start.
        Application.targetFrameRate = 60;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
