using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Every test drives the one engine of the process, so none runs in parallel with another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public void SplashLoadsMainMenuOnceItsAnimationStops()
    {
        Engine.Reset();
        Scenes.RegisterAll();
        Engine.LoadScene(Scenes.Splash);
        var animation = Object.FindFirstObjectByType<Animation>();

        Engine.Run(0.5f, Commands.FrameTime);
        Assert.True(animation.isPlaying);
        Assert.Equal(Scenes.Splash, SceneManager.GetActiveScene().name);

        Engine.Run(0.6f, Commands.FrameTime);
        Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().name);
        Assert.Null(Object.FindFirstObjectByType<SplashScreen>());
    }
}
