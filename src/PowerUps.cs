/*
 * A pickup that acts when an object tagged Ball or BallDuplicate enters its trigger. The powerUp
 * value picks the effect: enlarge the ball, turn on the floor, spawn three extra balls, split the
 * ball into three, turn on the mirror pin, or light a KING letter. Most branches destroy the
 * pickup at once. The extra-ball branch hides it and destroys it when the spawn coroutine ends.
 * Letter pickups choose a random sprite in Start, and that sprite's name later decides which
 * letter lights up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity; // AUDIO

public class PowerUps : MonoBehaviour
{
    public enum PowerUp
    {
        ExtraBall, SplitBall, DuplicatePin, MegaBall, Floor, KINGLETTER
    }

    public PowerUp powerUp;
    public GameObject particlePrefab;
    public List<Sprite> letterSprites;
    /// <summary>
    /// currLifeTime is only read in this class. Update destroys the pickup once it reaches
    /// maxLifeTime, for example at 3 with the default.
    /// </summary>
    public int currLifeTime;
    public int maxLifeTime = 3;

    // AUDIO
    [Header("Audio Letter Sound")]
    [EventRef]
    [SerializeField] internal string m_soundLetter;
    [SerializeField] internal FMOD.Studio.EventInstance m_eventLetter;
    [Header("Audio Double Pin Sound")]
    [EventRef]
    [SerializeField] internal string m_soundDoublePin;
    [SerializeField] internal FMOD.Studio.EventInstance m_eventDoublePin;
    [Header("Audio Extra Balls Sound")]
    [EventRef]
    [SerializeField] internal string m_soundExtraBalls;
    [SerializeField] internal FMOD.Studio.EventInstance m_eventExtraBalls;
    [Header("Audio Split Ball Sound")]
    [EventRef]
    [SerializeField] internal string m_soundSplitBall;
    [SerializeField] internal FMOD.Studio.EventInstance m_eventSplitBall;
    [Header("Audio Floor Bounce Sound")]
    [EventRef]
    [SerializeField] internal string m_soundFloorBounce;
    [SerializeField] internal FMOD.Studio.EventInstance m_eventFloorBounce;
    [Header("Audio Mega Ball Sound")]
    [EventRef]
    [SerializeField] internal string m_soundMegaBall;
    [SerializeField] internal FMOD.Studio.EventInstance m_eventMegaBall;

    // Start is called before the first frame update
    void Start()
    {
        if (powerUp == PowerUp.KINGLETTER )
        {
            // The sprite chosen here is matched by name in OnTriggerEnter2D, so the letter sprites
            // must be named "KING_K-full", "KING_I-full", "KING_N-full" and "KING_G-full".
            GetComponentInChildren<SpriteRenderer>().sprite = letterSprites[Random.Range(0, letterSprites.Count)];
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(currLifeTime >= maxLifeTime)
        {
            Destroy(gameObject);
        }
    }

    public void SpawnMegaBall(Collider2D collision)
    {
        AUDIO_PlayOneShot(m_eventMegaBall, m_soundMegaBall);
        // The scale is based on the prefab's scale, not the ball's current one, so several mega
        // pickups in a row don't keep growing the ball. A prefab scale of 0.5 gives 0.875.
        collision.transform.localScale = Gameplay.instance.bs.ballPrefab.transform.localScale * 1.75f;
        Gameplay.instance.bs.megaBall = true;
        Destroy(gameObject);
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        // Both original balls and duplicate balls set off a pickup.
        if (collision.GetComponent<Collider2D>().CompareTag("Ball") || collision.GetComponent<Collider2D>().CompareTag("BallDuplicate"))
        {
            // The particle effect is optional and appears where the ball is.
            if(particlePrefab)
                GameObject.Instantiate(particlePrefab, collision.transform.position, Quaternion.identity);
            if(powerUp == PowerUp.MegaBall)
            {
                SpawnMegaBall(collision);
            }
            else if(powerUp == PowerUp.Floor)
            {
                AUDIO_PlayOneShot(m_eventFloorBounce, m_soundFloorBounce);
                Gameplay.instance.floorPowerObject.SetActive(true);
                Destroy(gameObject);
            }
            else if(powerUp == PowerUp.ExtraBall)
            {
                if(Gameplay.instance.currLevel % 5 == 4000)
                {
                    SpawnMegaBall(collision);
                }
                else
                {
                    AUDIO_PlayOneShot(m_eventExtraBalls, m_soundExtraBalls);
                    StartCoroutine(SpawnExtraBalls());
                }
            }
            else if(powerUp == PowerUp.SplitBall)
            {
                if (Gameplay.instance.currLevel % 5 == 4000)
                {
                    SpawnMegaBall(collision);
                }
                else
                {
                    AUDIO_PlayOneShot(m_eventSplitBall, m_soundSplitBall);
                    // Split: two copies appear at the ball's position. Their x velocity is the
                    // ball's doubled, one copy mirrored, and y is kept. A ball moving at (3, 5)
                    // makes copies at (-6, 5) and (6, 5) and keeps its own velocity. All three
                    // take the split sprite.
                    GameObject temp = Instantiate(Gameplay.instance.bs.ballPrefab, collision.transform.position, Quaternion.identity);
                    temp.tag = "BallDuplicate";
                    Vector3 currVelocity = collision.GetComponent<Rigidbody2D>().velocity;
                    temp.GetComponent<Rigidbody2D>().velocity = new Vector3(currVelocity.x * -2, currVelocity.y, currVelocity.z);
                    temp.GetComponent<SpriteRenderer>().sprite = Gameplay.instance.splitBallSprite;
                    temp = Instantiate(Gameplay.instance.bs.ballPrefab, collision.transform.position, Quaternion.identity);
                    temp.tag = "BallDuplicate";
                    temp.GetComponent<Rigidbody2D>().velocity = new Vector3(currVelocity.x * 2, currVelocity.y, currVelocity.z);
                    temp.GetComponent<SpriteRenderer>().sprite = Gameplay.instance.splitBallSprite;
                    collision.GetComponent<SpriteRenderer>().sprite = Gameplay.instance.splitBallSprite;
                    Destroy(gameObject);
                }
            }
            else if(powerUp == PowerUp.DuplicatePin)
            {
                // The mirror pin turns on only when king.currentLife is -1, and its life count
                // restarts at 0. In any other case the pickup is used up with no effect.
                if(Gameplay.instance.king.currentLife == -1)
                {
                    AUDIO_PlayOneShot(m_eventDoublePin, m_soundDoublePin);
                    Gameplay.instance.mirrorPin.SetActive(true);
                    Gameplay.instance.currMirrorPinLife = 0;
                }
                Destroy(gameObject);
            }
            else if(powerUp == PowerUp.KINGLETTER)
            {
                // For each letter, the matching UI image takes the KING component's active color
                // and its active sprite, index 0 to 3 for K, I, N and G. The letter is added to
                // lettersCollected only once.
                if(GetComponentInChildren<SpriteRenderer>().sprite.name == "KING_K-full")
                {
                    GameObject.Find("Image_K").GetComponent<Image>().color = GameObject.Find("Text_KING").GetComponent<KING>().letterActiveColor;
                    GameObject.Find("Image_K").GetComponent<Image>().sprite = GameObject.Find("Text_KING").GetComponent<KING>().activeSprites[0];
                    if(GameObject.Find("Text_KING").GetComponent<KING>().lettersCollected.Contains("K") == false)
                        GameObject.Find("Text_KING").GetComponent<KING>().lettersCollected.Add("K");
                }
                else if (GetComponentInChildren<SpriteRenderer>().sprite.name == "KING_I-full")
                {
                    GameObject.Find("Image_I").GetComponent<Image>().color = GameObject.Find("Text_KING").GetComponent<KING>().letterActiveColor;
                    GameObject.Find("Image_I").GetComponent<Image>().sprite = GameObject.Find("Text_KING").GetComponent<KING>().activeSprites[1];
                    if (GameObject.Find("Text_KING").GetComponent<KING>().lettersCollected.Contains("I") == false)
                        GameObject.Find("Text_KING").GetComponent<KING>().lettersCollected.Add("I");
                }
                else if (GetComponentInChildren<SpriteRenderer>().sprite.name == "KING_N-full")
                {
                    GameObject.Find("Image_N").GetComponent<Image>().color = GameObject.Find("Text_KING").GetComponent<KING>().letterActiveColor;
                    GameObject.Find("Image_N").GetComponent<Image>().sprite = GameObject.Find("Text_KING").GetComponent<KING>().activeSprites[2];
                    if (GameObject.Find("Text_KING").GetComponent<KING>().lettersCollected.Contains("N") == false)
                        GameObject.Find("Text_KING").GetComponent<KING>().lettersCollected.Add("N");
                }
                else if (GetComponentInChildren<SpriteRenderer>().sprite.name == "KING_G-full")
                {
                    GameObject.Find("Image_G").GetComponent<Image>().color = GameObject.Find("Text_KING").GetComponent<KING>().letterActiveColor;
                    GameObject.Find("Image_G").GetComponent<Image>().sprite = GameObject.Find("Text_KING").GetComponent<KING>().activeSprites[3];
                    if (GameObject.Find("Text_KING").GetComponent<KING>().lettersCollected.Contains("G") == false)
                        GameObject.Find("Text_KING").GetComponent<KING>().lettersCollected.Add("G");
                }
                // CheckLetters runs after every letter pickup, even if the sprite matched none of
                // the four names.
                GameObject.Find("Text_KING").GetComponent<KING>().CheckLetters();
                Destroy(gameObject);
                // Destroy waits until the end of the frame, so this call still runs and plays the
                // sound.
                AUDIO_PlayOneShot(m_eventLetter, m_soundLetter);
            }
        }
    }

    /// <summary>
    /// The collider and sprite are turned off first so the pickup can't fire again and disappears
    /// from view. The object itself must stay alive while the coroutine runs. Three balls appear at
    /// spawnPoint, 0.5 s apart in scaled time, each tagged BallDuplicate with the extra-ball
    /// sprite. The pickup is then destroyed, about 1 s after it was touched.
    /// </summary>
    public IEnumerator SpawnExtraBalls()
    {
        GetComponent<Collider2D>().enabled = false;
        GetComponent<SpriteRenderer>().enabled = false;
        GameObject ballInstance = Instantiate(Gameplay.instance.bs.ballPrefab, Gameplay.instance.bs.spawnPoint.position, Quaternion.identity);
        ballInstance.GetComponent<SpriteRenderer>().sprite = Gameplay.instance.extraBallSprite;
        ballInstance.tag = "BallDuplicate";
        yield return new WaitForSeconds(0.5f);
        ballInstance = Instantiate(Gameplay.instance.bs.ballPrefab, Gameplay.instance.bs.spawnPoint.position, Quaternion.identity);
        ballInstance.GetComponent<SpriteRenderer>().sprite = Gameplay.instance.extraBallSprite;
        ballInstance.tag = "BallDuplicate";
        yield return new WaitForSeconds(0.5f);
        ballInstance = Instantiate(Gameplay.instance.bs.ballPrefab, Gameplay.instance.bs.spawnPoint.position, Quaternion.identity);
        ballInstance.GetComponent<SpriteRenderer>().sprite = Gameplay.instance.extraBallSprite;
        ballInstance.tag = "BallDuplicate";
        Destroy(gameObject);
    }

    /// <summary>
    /// Each call plays the event once through a new instance that is placed at this object and
    /// released.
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
