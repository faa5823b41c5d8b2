using UnityEngine.SceneManagement;
using UnityEngine;

public class AutoLoad : MonoBehaviour
{
    [SerializeField] bool isBootStrapScene = false;

    /// <summary>
    /// Update schedules the Invoke while the flag is on and none is pending; the scene load fires
    /// 0.85 s after it.
    /// </summary>
    void Update() {
        if(isBootStrapScene && !IsInvoking("LoadFromBootStrap")) {
            Invoke("LoadFromBootStrap", 0.85f);
        }
    }
    
    /// <summary>
    /// Loads the scene at build index 1.
    /// </summary>
    public void LoadFromBootStrap() => SceneManager.LoadScene(1);
} 
