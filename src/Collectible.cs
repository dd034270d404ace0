using UnityEngine;

/// <summary>
/// An item of the level. A ball that takes it counts it toward the level and the streak, whose
/// window starts again at each pickup; the last one starts the level-complete sequence, which
/// waits for that ball to drain.
/// </summary>
public class Collectible : MonoBehaviour
{
    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.GetComponent<Collider2D>().CompareTag("Ball") || collision.GetComponent<Collider2D>().CompareTag("BallDuplicate"))
        {
            Gameplay.instance.currItemCount++;
            Gameplay.instance.currDiamondsInARow++;
            Gameplay.instance.currTimeDiamondsInARow = 0f;

            int items;
            if (Gameplay.instance.challengeLevel)
            {
                items = Gameplay.instance.challenges[Gameplay.instance.currChallengeLevel - 1].items;
            }
            else
            {
                items = Gameplay.instance.levels[Gameplay.instance.currLevel - 1].items;
            }
            Gameplay.instance.itemCountText.text = (items - Gameplay.instance.currItemCount).ToString();

            Destroy(gameObject);

            // Runs on Gameplay, so removing this item does not stop it.
            if (Gameplay.instance.currItemCount == items)
            {
                Gameplay.instance.BSShowLevelCompleteWrapper(collision.gameObject);
            }
        }
    }
}
