/*
 * Checks that after start-up the main-menu manager exists in its MainMenu condition with its
 * canvas object shown, and that the active scene is the one at build index 1.
 */
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void Boot_LoadsMainScene_IntoMainMenu()
    {
        Assert.NotNull(MainMenuManager._current);
        Assert.Equal(MainMenuCondition.MainMenu, MainMenuManager._current._mainMenuCondition);
        Assert.True(((GameObject)Build.Get(MainMenuManager._current, "_mainMenuCanvasObject")).activeSelf);
        Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
    }
}
