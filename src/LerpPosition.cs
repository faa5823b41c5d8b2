/*
 * Eases this object toward one of a set of target transforms each frame. The target is chosen by a
 * clamped index that other code sets through Apply_PositionIndex.
 */
using UnityEngine;

public class LerpPosition : MonoBehaviour
{
    [Header("Lerp Position")]
    [SerializeField] private float _lerpSpeed = 12.65f;
    [SerializeField] private int _startingIndex = 0;
    [SerializeField] private Transform[] _positionIndex = new Transform[0];
    private int _currentIndex;
    public int _CurrentIndex
    {
        get => _currentIndex;
        set
        {
            // Clamps into the array: with three targets, 5 becomes 2 and -2 becomes 0.
            if (value < 0)
            {
                value = 0;
            }
            if (value > _positionIndex.Length - 1)
            {
                value = _positionIndex.Length - 1;
            }

            _currentIndex = value;
        }
    }

    /*   INIT  */
    private void Awake()
    {
        Init_ExtractPositionIndex();
    }
    private void Init_ExtractPositionIndex()
    {
        for (int i = 0; i < _positionIndex.Length; i++)
        {
            // Targets are unparented so they stay put in world space when this object moves.
            _positionIndex[i].SetParent(null);
        }
        _CurrentIndex = _startingIndex;
    }
    /*   INIT  */


    /*   HANDLE LERP POSITION  */
    public void Apply_PositionIndex(int _index)
    {
        _CurrentIndex = _index;
    }
    public void Set_LerpSpeed(float _speed)
    {
        _lerpSpeed = _speed;
    }
    
    private void Update()
    {
        Handle_LerpToPosition();
    }
    private void Handle_LerpToPosition()
    {
        // Moves a fraction lerpSpeed*deltaTime of the remaining gap each frame, so 12.65 at 60 fps
        // covers about 21 percent.
        transform.position = Vector3.Lerp(transform.position, _positionIndex[_currentIndex].position, _lerpSpeed * Time.deltaTime);
    }
    /*   HANDLE LERP POSITION  */
}
