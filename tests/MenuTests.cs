using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void FirstLaunchWritesDefaultsAndKeepsTheTutorial()
    {
        Boot();
        Assert.Equal(5, PlayerPrefs.GetInt("aimSensitivity"));
        Assert.Equal(2, PlayerPrefs.GetInt("quality"));
        Assert.True(PlayerPrefs.HasKey("highestKillstreak_online"));
        Assert.Equal("US", PlayerPrefs.GetString("region"));
        Assert.True(GameObject.Find("Tutorial"));
        NoExceptions();
    }
}
