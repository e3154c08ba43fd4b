using UnityEngine;
using Xunit;

/// <summary>Ads, the player's animation, Back and the game-mode buttons, past the popup.</summary>
public class GameTests
{
    [Fact]
    public void Ads_AreRequestedAtAwake_ShownAndRequestedAgain()
    {
        Scene scene = null;
        // Ads are requested at Awake, so the log must be captured while the scene is built.
        string log = Game.Log(() => scene = Game.Subscribed());
        Assert.Contains("AdMob: interstitial ca-app-pub-XXXXXXXXXXXXXXXX/NNNNNNNNNN loaded", log);
        Assert.Contains("Chartboost: interstitial cached", log);

        log = Game.Log(() => scene.Do("click AdMob"));
        // Two lines after the show comes a "loaded" line, which shows that a new interstitial was
        // requested after showing.
        Assert.Matches("showing interstitial .*\n.*\n.*loaded", log);
        log = Game.Log(() => { scene.Do("click Chartboost"); scene.Do("click Chartboost"); });
        // Splitting on the phrase gives one more piece than it has matches, so two clicks give two
        // shows.
        Assert.Equal(2, log.Split("Chartboost: showing interstitial").Length - 1);
    }

    [Fact]
    public void PlayerAnimation_SetsAnimState()
    {
        Scene scene = Game.Subscribed();
        // Each button maps to its AnimState value: Run 1, Slide 2, Jump 3, Death 4.
        foreach (var (button, state) in new[] { ("Run", 1), ("Jump", 3), ("Slide", 2), ("Death", 4) })
        {
            scene.Do("click " + button);
            Assert.Equal(state, scene.player.GetComponent<Animator>().GetInteger("AnimState"));
        }
    }

    [Fact]
    public void Back_LoadsLevel0()
    {
        Scene scene = Game.Subscribed();
        Assert.Contains("Loading level 0", Game.Log(() => scene.Do("click Back")));
        Assert.Equal(0, Application.loadedLevel);
    }

    [Fact]
    public void GameModeButtons_LogTheirNames_AndChangeNothingElse()
    {
        Scene scene = Game.Subscribed();
        string screen = scene.Screen();
        // scene.Do returns the screen, so the printed log must be just the mode's name followed by
        // a screen identical to the one before the click.
        Assert.Equal("load_scene1\n" + screen + "\n", Game.Log(() => System.Console.WriteLine(scene.Do("click Mode1"))));
        Assert.Contains("load_scene2", Game.Log(() => scene.Do("click Mode2")));
    }
}
