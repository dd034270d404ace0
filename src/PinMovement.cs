/*
 * Drives one flipper pin with 2D physics. Update records a mouse press in flipPressed, and
 * FixedUpdate turns it into a single upward impulse at forcePos and plays the flip sound. For as
 * long as the button is held, each physics step applies an impulse twice as strong. Both kinds of
 * impulse first zero the body's motion. On enable, the pin takes the sprite selected in Gameplay.
 * A pin that is mirrored on x slides its parent in from 2.2 units to the left and ends at iniPos.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity; // AUDIO

public class PinMovement : MonoBehaviour
{
    public Rigidbody2D rbody;
    public bool variableForce;
    public Animation anim;
    public float hitForce = 2000;
    public float forceTime = 1;
    public Transform forcePos;
    public Vector3 iniPos;
    bool flipPressed;

    // AUDIO
    [Header("Audio Flip Sound")]
    [EventRef]
    [SerializeField] internal string m_soundFlip;
    [SerializeField] internal FMOD.Studio.EventInstance m_eventFlip;

    void Awake()
    {
        // Awake runs before this script's OnEnable, so iniPos is set before PlayTween first reads
        // it.
        iniPos = transform.parent.position;
    }

    // Start is called before the first frame update
    void Start()
    {
        rbody = GetComponent<Rigidbody2D>();
        anim = GetComponent<Animation>();
        // A mirrored pin's parent is put back at its home position and slides in again.
        if(transform.lossyScale.x < 0)
        {
            transform.parent.position = iniPos;
            StartCoroutine(PlayTween());
        }

        if (variableForce == true)
        {
            forceTime = 0;
        }
    }

    // A press is caught each frame and spent by the next physics step, however many steps the
    // frame has.
    void Update()
    {
        // Presses made while time is paused are not stored.
        if (Input.GetMouseButtonDown(0) && Time.timeScale > 0f) flipPressed = true;
    }

    void FixedUpdate()
    {
        if(flipPressed && Time.timeScale>0f)
        {
            flipPressed = false;
            // Zeroing velocity and spin makes each flip give the same result whatever the pin was
            // doing before.
            rbody.velocity = Vector3.zero;
            rbody.angularVelocity = 0;
            // Scaling the impulse by mass cancels out the body's mass. With the default of 2000,
            // the velocity change from the push is hitForce whatever the mass.
            rbody.AddForceAtPosition(Vector2.up * hitForce * rbody.mass, forcePos.position, ForceMode2D.Impulse);
            AUDIO_PlayOneShot(m_eventFlip, m_soundFlip);
        }
        // While held, every physics step resets the motion again and pushes with twice the tap
        // impulse.
        if(Input.GetMouseButton(0) && Time.timeScale > 0f)
        {
            rbody.velocity = Vector3.zero;
            rbody.angularVelocity = 0;
            rbody.AddForceAtPosition(Vector2.up * hitForce * rbody.mass * 2, forcePos.position, ForceMode2D.Impulse);
        }
        if(Input.GetMouseButtonUp(0))
        {
            
        }
    }

    public void OnEnable()
    {
        // The pin sprite is the entry in pinSpriteList at index s_selectedPinSprite.
        GetComponent<SpriteRenderer>().sprite = Gameplay.instance.pinSpriteList[Gameplay.instance.s_selectedPinSprite];
        StartCoroutine(PlayTween());
    }

    /// <summary>
    /// Only mirrored pins move. iTween moves the parent from 2.2 units left of home to home over
    /// 0.5 s. After a wait of the same length, the position is set to home again so the slide ends
    /// exactly there.
    /// </summary>
    public IEnumerator PlayTween()
    {
        if (transform.lossyScale.x < 0)
        {
            transform.parent.position = iniPos;
            iTween.MoveFrom(transform.parent.gameObject, (iniPos - new Vector3(2.2f, 0, 0)), 0.5f);
            yield return new WaitForSeconds(0.5f);
            transform.parent.position = iniPos;
        }
    }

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
