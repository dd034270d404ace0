/*
 * Plays up or down flipper clips on the attached Animation component, with a sound only on the up
 * motion.
 */
using UnityEngine;

public class MainMenuFlipperAnim : MonoBehaviour {
	
	[HeaderAttribute ("Audio Flipper Sound")]
	[SerializeField]
	[FMODUnity.EventRef]
	internal string m_soundFlipper;
	
	[SerializeField]
	internal FMOD.Studio.EventInstance m_eventFlipper;
	
    public Animation anim;
    public AnimationClip upAnim, downAnim;

	// Use this for initialization
	void Start () 
    {
        // Overwrites any Animation assigned in the Inspector with the one on this GameObject.
        anim = GetComponent<Animation>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void FlipperUpAnim()
    {
		AUDIO_PlayOneShot(m_eventFlipper, m_soundFlipper);
        // The clip is assigned before Play so that Play runs that clip.
        anim.clip = upAnim;
        anim.Play();
    }

    public void FlipperDownAnim()
    {
        anim.clip = downAnim;
        anim.Play();
    }

	/// <summary>
	/// Each call creates, positions, starts and releases a new FMOD instance; an empty path logs a
	/// warning instead.
	/// </summary>
	private void AUDIO_PlayOneShot(FMOD.Studio.EventInstance audioEvent, string audioName)
	{
		if (audioName.Length > 0) 
		{
			audioEvent = FMODUnity.RuntimeManager.CreateInstance(audioName);
			audioEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(this.gameObject));
			audioEvent.start();
			audioEvent.release();
		}
		else
		{
			Debug.LogWarning("AUDIO: Missing audio event!", this);	
		}
	}
}
