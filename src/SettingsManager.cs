/*
 * Start and Update are empty, so this component does nothing at runtime.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsManager : MonoBehaviour
{
    void Start() {

    }

    void Update()
    {


    }

       
}
