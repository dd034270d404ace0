/*
 * Collects a cherry when a ball or ball duplicate enters its trigger. It adds one to the shared
 * cherry count, spawns the floating text prefab at its position, destroys itself and plays a
 * pickup sound placed at this object.
 */
using UnityEngine;

public class Cherry : MonoBehaviour
{
	public GameObject cherryAnimText;

    [Header("Audio Cherry Sound")]
    [FMODUnity.EventRef]
    [SerializeField]
    internal string m_soundCherry = null;
    [SerializeField]
    internal FMOD.Studio.EventInstance m_eventCherry;

    // Use this for initialization
    void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{

	}

	public void OnTriggerEnter2D (Collider2D collision)
	{
		if (collision.GetComponent<Collider2D> ().CompareTag ("Ball") || collision.GetComponent<Collider2D> ().CompareTag ("BallDuplicate"))
		{
			Gameplay.instance.s_currCherryCount++;
			Instantiate (cherryAnimText, transform.position, Quaternion.identity);
			// Destroy only takes effect at the end of the frame, so the sound call below still
			// runs and can read this object's position.
			Destroy (gameObject);
			AUDIO_PlayOneShot(m_eventCherry, m_soundCherry);
		}
	}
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
