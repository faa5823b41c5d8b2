using UnityEngine;
using System.Linq;

/// <summary>
/// Key toggle for texture filtering on materials that use the "Unlit/ColorAdjust" shader: O for
/// bilinear, P for point.
/// </summary>
public class VisualManager : MonoBehaviour
{
    //Visual Manager
    //this is mainly for atlyss where the images are way too pixelated so we find every material using that color correction shader and sets the anisotrophic filtering and filter mode

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.O))
            Apply_FilteringMode(FilterMode.Bilinear);

        if (Input.GetKeyDown(KeyCode.P))
            Apply_FilteringMode(FilterMode.Point);

    }

    private void Apply_FilteringMode(FilterMode _filterMode)
    {
        // FindObjectsOfTypeAll also returns loaded assets that are not in the scene, so every
        // matching material in memory is changed.
        var textures = Resources.FindObjectsOfTypeAll(typeof(Material))
         .ToList()
         .Select(material => (Material)material)
         .Where(material => material.shader.name == "Unlit/ColorAdjust" && material.mainTexture != null)
         .Select(material => material.mainTexture);

        foreach (Texture texture in textures)
        {
            // Anisotropy is set to 16 in both modes.
            texture.anisoLevel = 16;
            texture.filterMode = _filterMode;
        }

    }
}
