/*
 * Plays the boss box sound whenever something tagged Ball or BallDuplicate collides with this
 * object's 2D collider.
 */
using UnityEngine;

public class Obstacle_BossLevel : MonoBehaviour {
	
	[HeaderAttribute ("Audio Boss Box Sound")]
	[SerializeField]
	[FMODUnity.EventRef]
	internal string m_soundObstacleBox;
	
	[SerializeField]
	internal FMOD.Studio.EventInstance m_eventObstacleBox;
	
    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void OnCollisionEnter2D(Collision2D collision)
	{
		// Colliders with other tags collide silently.
		if (collision.collider.CompareTag("Ball") || collision.collider.CompareTag("BallDuplicate"))
		{	            
			AUDIO_PlayOneShot(m_eventObstacleBox, m_soundObstacleBox);
		}
	}
	
	/// <summary>
	/// Each hit creates its own FMOD instance, places it at this GameObject, starts it and releases
	/// it, so rapid hits can overlap; an empty event path logs a warning.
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
