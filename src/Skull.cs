/*
 * A spinning hazard: each frame it turns about its z axis. When a ball hits it, it plays a sound,
 * hides its sprite and stops and destroys the ball. Depending on Gameplay.instance.ballCount, it
 * then asks for a game-over check or a new ball. It destroys itself one second later.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class Skull : MonoBehaviour
{
    //AUDIO
    [Header("Audio Skull Sound")][EventRefAttribute]
    [SerializeField]
    internal string m_soundSkull;
    [SerializeField]
    internal FMOD.Studio.EventInstance m_eventSkull;

    public float rotSpeed = 200.0f;

    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        // Scaling by deltaTime makes rotSpeed a rate in degrees per second, independent of frame
        // rate.
        transform.Rotate(Vector3.forward * Time.deltaTime * rotSpeed);
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        // The tag is read from the other object's Collider2D, which shares its GameObject's tag.
        if (collision.gameObject.GetComponent<Collider2D>().CompareTag("Ball"))
        {
            AUDIO_PlayOneShot(m_eventSkull, m_soundSkull);


            GetComponent<SpriteRenderer>().enabled = false;
            collision.gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;

            // A count of zero or less goes to the game-over check; any higher count spawns the
            // next ball.
            if (Gameplay.instance.ballCount <= 0)
            {
                Gameplay.instance.bs.CheckGameOverWrapper();
            }
            else
            {
                Gameplay.instance.bs.SpawnBallWrapper();
            }

            Destroy(collision.gameObject);
            // The delayed destroy keeps the hidden skull alive for one more second after the hit.
            Destroy(gameObject, 1.0f);
        }
    }

    private void AUDIO_PlayOneShot(EventInstance audioEvent, string audioName)
    {
        if (audioName.Length > 0)
        {
            audioEvent = RuntimeManager.CreateInstance(audioName);
            audioEvent.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            audioEvent.start();
            audioEvent.release();
        }
        else
        {
            Debug.LogWarning("AUDIO: Missing audio event!", this);
        }
    }
}
