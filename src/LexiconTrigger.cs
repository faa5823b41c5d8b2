/*
 * Hands its inspector text to any entering object that has a PlayerLexicon; objects without one
 * are ignored.
 */
using Mirror;
using UnityEngine;

public class LexiconTrigger : MonoBehaviour
{
    [TextArea]
    [SerializeField] private string _lexiconInfo = "There is nothing of interest here.";

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.TryGetComponent(out PlayerLexicon _lexicon))
        {
            _lexicon.Apply_LexiconInfo(_lexiconInfo);
        }
    }
}
