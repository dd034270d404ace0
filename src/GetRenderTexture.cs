/*
 * Each frame renders the main camera into renderTexture, then clears the camera target and active
 * texture so screen rendering resumes.
 */
using UnityEngine;

public class GetRenderTexture : MonoBehaviour {

    public RenderTexture renderTexture;

    void Start () {
	
	}

    void Update()
    {
        Camera.main.targetTexture = renderTexture;

        RenderTexture.active = renderTexture;

        // then render your camera manually
        Camera.main.Render();

        RenderTexture.active = null;

        Camera.main.targetTexture = null;
    }
}
