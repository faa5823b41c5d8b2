// The start: sets the data folder, registers the scenes, loads the bootstrap scene and runs the frame
// loop at 60 frames a second until the process is ended.
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main()
    {
        Application.dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Data");
        Directory.CreateDirectory(Application.dataPath);
        Debug.Echo = true;
        Scenes.Register();
        SceneManager.LoadScene(0);
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (long frame = 1; ; frame++)
        {
            Engine.Step(1f / 60);
            int wait = (int)(frame * 1000 / 60 - clock.ElapsedMilliseconds);
            if (wait > 0) Thread.Sleep(wait);
        }
    }
}
