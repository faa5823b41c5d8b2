/*
 * Holds the Animator that drives an ear display.
 */
using UnityEngine;

public class EarDisplayElement : MonoBehaviour
{
    [Header("Ear Conditionals")]
    public Animator _earAnimator = null;
}
