using UnityEngine;

/// <summary>
/// Purchase flags read by the shop, the power-ups and the XP bar. Nothing in the game buys: they
/// start false and are saved and loaded with the other s_ fields.
/// </summary>
public class IAPs : MonoBehaviour
{
    public bool s_unlockPowerups, s_ballPackA, s_ballPackB, s_flipperPackA, s_flipperPackB;
}
