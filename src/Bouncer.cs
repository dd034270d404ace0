/*
 * Pushes any ball or ball duplicate that hits this bouncer straight away from the bouncer's centre
 * at a fixed speed. On each hit it also lights a glow object for a tenth of a second and plays a
 * one-shot sound at this object's position. Nothing is kept from one hit to the next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bouncer : MonoBehaviour
{
	public GameObject	glow;
	public float		bounceForce;
	
    [Header("Audio Bounce Sound")]
    [FMODUnity.EventRef]
    [SerializeField]
    internal string m_soundBounce = null;
    [SerializeField]
    internal FMOD.Studio.EventInstance m_eventBounce;

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
		
	}

	public void OnCollisionEnter2D (Collision2D c)
	{
		if (c.collider.CompareTag ("Ball") || c.collider.CompareTag ("BallDuplicate"))
		{
			// The ball's velocity is replaced, not added to, so its old speed is lost. For
			// example, a contact at (1,1) with the centre at (0,0) gives the direction
			// (0.707,0.707), which is then scaled by bounceForce.
			c.rigidbody.velocity = (c.contacts [0].point - new Vector2 (transform.position.x, transform.position.y)).normalized * bounceForce;

			StartCoroutine (ShowGlow ());

            AUDIO_PlayOneShot(m_eventBounce, m_soundBounce);
        }
	}

	public IEnumerator ShowGlow ()
	{
		glow.SetActive (true);
		yield return new WaitForSeconds (0.1f);
		glow.SetActive (false);
	}

    void AUDIO_PlayOneShot(FMOD.Studio.EventInstance audioEvent, string audioName)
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
