using UnityEngine.SceneManagement;
using UnityEngine;

public class AutoLoad : MonoBehaviour
{
    [SerializeField] bool isBootStrapScene = false;

    /// <summary>
    /// Update schedules a new Invoke every frame while the flag is on; the scene load fires 0.85 s
    /// after the first one.
    /// </summary>
    void Update() {
        if(isBootStrapScene) {
            Invoke("LoadFromBootStrap", 0.85f);
        }
    }
    
    /// <summary>
    /// Loads the scene at build index 1.
    /// </summary>
    public void LoadFromBootStrap() => SceneManager.LoadScene(1);
} 
