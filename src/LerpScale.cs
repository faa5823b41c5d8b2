using UnityEngine;

/// <summary>
/// Eases its local scale toward setScale; each frame covers a fraction of the remaining gap, so it
/// slows on approach.
/// </summary>
public class LerpScale : MonoBehaviour
{
    [Header("Lerp Scale")]
    [SerializeField] private float _lerpSpeed = 12.65f;
    public Vector3 setScale = Vector3.one;

    private void Update()
    {
        Handle_LerpToScale();
    }
    private void Handle_LerpToScale()
    {
        transform.localScale = Vector3.Lerp(transform.localScale, setScale, _lerpSpeed * Time.deltaTime);
    }
}
