using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossLevel_CollectibleBox : MonoBehaviour
{
	public GameObject	explosion;
	
    [Header ("Audio Boss Box Sound")]
    [FMODUnity.EventRef]
    [SerializeField]
    internal string m_soundBossBox = null;
    [SerializeField]
    internal FMOD.Studio.EventInstance m_eventBossBox;

	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{

	}

	public void OnCollisionEnter2D (Collision2D collision)
	{
		// Both the main ball and its duplicates break the box.
		if (collision.collider.CompareTag ("Ball") || collision.collider.CompareTag ("BallDuplicate"))
		{
            AUDIO_PlayOneShot(m_eventBossBox, m_soundBossBox);

            StartCoroutine (DelayedSetActiveFalse ());
		}
	}

	public IEnumerator DelayedSetActiveFalse ()
	{
		Instantiate (explosion, transform.position, Quaternion.identity);

		GetComponent<SpriteRenderer> ().enabled = false;
		GetComponent<Collider2D> ().enabled = false;
		// The sprite and collider are off at once so the box is gone, for a second ball too, while
		// the explosion starts; the object is deactivated only after 0.2 seconds.
		yield return new WaitForSeconds (0.2f);
		gameObject.SetActive (false);
	}
    private void AUDIO_PlayOneShot(FMOD.Studio.EventInstance audioEvent, string audioName)
    {
        // A null or empty event path is never played; an empty one logs a warning instead.
        if (audioName.Length > 0)
        {
            // The new instance is assigned only to the parameter, so the serialized field keeps
            // its old value.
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
