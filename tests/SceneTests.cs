/*
 * For each scene it starts at the main menu with level 0 of pack 0 selected, then asks
 * Globals.LoadNextScene for that scene. It steps frames until the scene is current and checks that
 * the scene's own controller was started. It also checks that the music and audio managers exist
 * there and that no errors were logged.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Each scene, as the start builds it, starts its controllers and runs without an error.</summary>
    public class SceneTests
    {
        [Theory]
        [InlineData("main-menu", typeof(MainMenuController))]
        [InlineData("Level_Select", typeof(LevelSelectController))]
        [InlineData("main", typeof(GridManager))]
        [InlineData("loading-screen", typeof(LoadingScreenController))]
        [InlineData("demo-menu", typeof(DemoStartGui))]
        public void TheSceneStartsAndRunsWithoutAnError(string scene, System.Type controller)
        {
            Globals.SetCurrentLevelIndex(0, 0);
            TestGame.Start(Globals.Scenes.MainMenu);
            // The loading screen cannot be asked for directly; any load goes through it, so asking
            // for the main menu lands there first and the loop stops on it.
            Globals.LoadNextScene(scene == Globals.Scenes.Loading ? Globals.Scenes.MainMenu : scene);
            Host.Step();
            // Capped at 120 frames, so a scene that never arrives fails at the assert below
            // instead of hanging.
            for (int frame = 0; frame < 120 && Host.SceneName != scene; frame++)
            {
                Host.Step();
            }
            Host.Wait(0.2f);

            Assert.Equal(scene, Host.SceneName);
            // Matches the exact type, so a subclass of the controller would not count.
            MonoBehaviour started = Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(b => b.GetType() == controller);
            Assert.NotNull(started);
            Assert.NotNull(Object.FindObjectOfType<MusicManager>());
            Assert.NotNull(Object.FindObjectOfType<AudioManager>());
            TestGame.AssertNoErrors();
        }
    }
}
