/*
 * A spinning hazard that removes balls tagged Ball when they hit it. After removing a ball, it
 * either asks bs to check for game over when ballCount is 0 or less, or asks it to spawn the next
 * ball. After its second hit it hides its sprite and destroys itself one second later.
 */
using UnityEngine;
using FMODUnity; // AUDIO

public class RedSkull : MonoBehaviour
{
    public int hitCount;
    /// <summary>
    /// Measured in degrees per second around z. Multiplying by Time.deltaTime keeps the spin the
    /// same at any frame rate, so 200 turns it 200° each second.
    /// </summary>
    public float rotSpeed = 200;

    // AUDIO
    [Header("Audio Skull Sound")]
    [EventRef]
    [SerializeField] internal string m_soundSkull;
    [SerializeField] internal FMOD.Studio.EventInstance m_eventSkull;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(Vector3.forward * Time.deltaTime * rotSpeed);
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        // Only the exact "Ball" tag counts, so duplicate balls tagged BallDuplicate bounce off
        // without being removed.
        if (collision.gameObject.GetComponent<Collider2D>().CompareTag("Ball"))
        {
            hitCount++;
            AUDIO_PlayOneShot(m_eventSkull, m_soundSkull);
            // The ball is stopped before it is destroyed later in this method.
            collision.gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            // With no balls left, the game-over check runs instead of a new ball being spawned.
            if(Gameplay.instance.ballCount <= 0)
            {
                Gameplay.instance.bs.CheckGameOverWrapper();
            }
            else
            {
                Gameplay.instance.bs.SpawnBallWrapper();
            }
            Destroy(collision.gameObject);
            // At the second hit the sprite hides at once, but the collider stays for the
            // one-second delay, so hits during that time still remove balls.
            if(hitCount >= 2)
            {
                GetComponent<SpriteRenderer>().enabled = false;
                Destroy(gameObject, 1);
            }
        }
    }

    /// <summary>
    /// Each call plays the skull event once through a new instance that is released straight after
    /// it starts.
    /// </summary>
    void AUDIO_PlayOneShot(FMOD.Studio.EventInstance audioEvent, string audioName)
    {
        if (audioName.Length > 0)
        {
            audioEvent = FMODUnity.RuntimeManager.CreateInstance(audioName);
            audioEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            audioEvent.start();
            audioEvent.release();
        }
        else
            Debug.LogWarning("AUDIO: Missing audio event!", this);
    }
}
