/*
 * Drives the main menu through Program.Act, which performs a named menu action with an optional
 * argument after a colon. Results are read from PlayerPrefs, Photon settings, static Setting
 * fields and the shown Text components. Tests that seed PlayerPrefs do so before Boot so the menu
 * sees the values while it loads, and each of them also seeds aimSensitivity.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void FirstLaunchWritesDefaultsAndKeepsTheTutorial()
    {
        // An empty save makes Boot write defaults, including sensitivity 5, quality 2, region US
        // and the online killstreak key, and keep the tutorial.
        Boot();
        Assert.Equal(5, PlayerPrefs.GetInt("aimSensitivity"));
        Assert.Equal(2, PlayerPrefs.GetInt("quality"));
        Assert.True(PlayerPrefs.HasKey("highestKillstreak_online"));
        Assert.Equal("US", PlayerPrefs.GetString("region"));
        Assert.True(GameObject.Find("Tutorial"));
        Assert.Equal("", Program.Shown("nameTxt").GetComponent<InputField>().text);
        NoExceptions();
    }

    [Fact]
    public void LaterLaunchDropsTheTutorialFillsTheNameAndShowsTheUpdateAlert()
    {
        // A seeded name and region reach Photon on load, with JP mapping to CloudRegionCode.jp.
        PlayerPrefs.SetString("region", "JP");
        PlayerPrefs.SetString("player_name", "Ann");
        PlayerPrefs.SetInt("aimSensitivity", 8);
        // The update-alert flag is cleared once the alert shows. The alert holds full height at
        // 3.5 s and has nearly closed by 5 s.
        MainMenu.showUpdateAlert = true;
        Boot();
        Assert.False(GameObject.Find("Tutorial"));
        Assert.Equal("Ann", Program.Shown("nameTxt").GetComponent<InputField>().text);
        Assert.Equal("Ann", PhotonNetwork.playerName);
        Assert.Equal(CloudRegionCode.jp, PhotonNetwork.region);
        Assert.Equal("8", Text("sensiText"));
        Assert.Equal("Please update the application", Text("alertTxt"));
        Assert.False(MainMenu.showUpdateAlert);
        Host.Run(3.5f);
        Assert.Equal(1, Program.Shown("Alert").transform.localScale.y);
        Host.Run(1.5f);
        Assert.True(Program.Shown("Alert").transform.localScale.y < 0.1f);
    }

    [Theory]
    [InlineData(11999, "15", "EXP 1499/1500", 1499 / 1500f)]
    [InlineData(12000, "16", "EXP 0/1500", 0f)]
    [InlineData(15500, "18", "EXP 500/1500", 1 / 3f)]
    public void RankFollowsTheCurveThenFlatBandsFrom12000(int experience, string rank, string exp, float bar)
    {
        // Below 12000 the rank follows a curve, with 11999 one short of rank 16. From 12000 each
        // rank is a flat band of 1500, so 15500 is rank 18 with 500 of 1500, a third of the bar.
        PlayerPrefs.SetInt("aimSensitivity", 5);
        PlayerPrefs.SetInt("experience", experience);
        Boot();
        Assert.Equal(rank, Text("rankTxt"));
        Assert.Equal(exp, Text("remExpTxt"));
        Assert.Equal(bar, Program.Shown("expBar").transform.localScale.x, 3);
    }

    [Fact]
    public void AimSensitivityStepsWithinOneToTen()
    {
        Boot();
        // Each step moves the level by one and is kept between 1 and 10. Sensitivity is the level
        // over 3, so 6 gives 2 and 1 gives 1/3.
        Act("Setting.SetAimSensitivity:1");
        Assert.Equal(6, PlayerPrefs.GetInt("aimSensitivity"));
        Assert.Equal(2f, Setting.sensitivity, 4);
        Act(Enumerable.Repeat("Setting.SetAimSensitivity:1", 5).ToArray());
        Assert.Equal("10", Text("sensiText"));
        Act(Enumerable.Repeat("Setting.SetAimSensitivity:-1", 12).ToArray());
        Assert.Equal("1", Text("sensiText"));
        // The in-game label follows the menu label.
        Assert.Equal("1", Text("sensiTextInGame"));
        Assert.Equal(1 / 3f, Setting.sensitivity, 4);
    }

    [Fact]
    public void QualityStepsBetweenLowAndHigh()
    {
        Boot();
        // The saved quality is one above the engine level: the default 2 gives level 1, and low
        // (level 0) is saved as 1. Steps stay within low and high.
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Act("Setting.SetQuality:1", "Setting.SetQuality:1");
        Assert.Equal("high", Text("qualityText"));
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Act("Setting.SetQuality:-1", "Setting.SetQuality:-1", "Setting.SetQuality:-1");
        Assert.Equal("low", Text("qualityText"));
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.Equal(1, PlayerPrefs.GetInt("quality"));
    }

    [Fact]
    public void StatisticsShowOfflineThenOnlineAfterASwap()
    {
        // 7 kills over 3 deaths is 2.333…, shown as 2.34, so the last digit rounds up.
        PlayerPrefs.SetInt("aimSensitivity", 5);
        PlayerPrefs.SetInt("kills_offline", 7);
        PlayerPrefs.SetInt("deaths_offline", 3);
        PlayerPrefs.SetInt("wins_online", 4);
        PlayerPrefs.SetInt("highestKillstreak_online", 9);
        Boot();
        Assert.Equal("7", Text("killsText"));
        Assert.Equal("2.34", Text("kdrText"));
        Assert.Equal("ONLINE [OFFLINE]", Text("currentStatusText"));
        // GetPlayerStatus:true switches to the online totals. With no losses saved, the win/loss
        // ratio shows the plain win count of 4.
        Act("Setting.GetPlayerStatus:true");
        Assert.Equal("0", Text("killsText"));
        Assert.Equal("4", Text("winsText"));
        Assert.Equal("4", Text("wlrText"));
        Assert.Equal("9", Text("killstreakText"));
        Assert.Equal("[ONLINE] OFFLINE", Text("currentStatusText"));
    }

    [Fact]
    public void LoadoutShowsEachSlotAndSavesOnlyUnlockedChoices()
    {
        PlayerPrefs.SetInt("aimSensitivity", 5);
        // 1500 experience unlocks the M4A1 as the next primary, but the choice after it needs rank
        // 10. A locked choice is shown while equipment0 keeps its last unlocked value.
        PlayerPrefs.SetInt("experience", 1500);
        Boot();
        Act("Setting.SetEquip:1");
        Assert.Equal("M4A1", Text("equipName"));
        Assert.Equal("750", Text("equipRpm"));
        Assert.Equal("30 + 1", Text("equipMagazine"));
        Assert.Equal("SCORE : 85", Text("equipAccuracyText"));
        Assert.Equal(1, PlayerPrefs.GetInt("equipment0"));
        // A second after each change lets the spray plot finish, because slot changes are ignored
        // while it draws.
        Host.Run(1);
        Act("Setting.SetEquip:1");
        Assert.Equal("<size=25><color=#ff0000>Unlock At Rank 10</color></size>", Text("equipName0"));
        Assert.Equal(1, PlayerPrefs.GetInt("equipment0"));
        Assert.Equal("UMP45", Program.Shown("equipIconButton0").GetComponent<RawImage>().texture.name);
        Host.Run(1);
        // The secondary and grenade slots keep saving 0 because their later choices are locked or
        // stepped back.
        Act("Setting.SetSlot:SECONDARY", "Setting.SetEquip:1");
        Assert.Equal("M9", Program.Shown("equipIcon1").GetComponent<RawImage>().texture.name);
        Assert.Equal("Unlock At Rank 10", System.Text.RegularExpressions.Regex.Replace(Text("equipName1"), "<[^>]*>", ""));
        Assert.Equal("10 + 1", Text("equipMagazine"));
        Assert.Equal(0, PlayerPrefs.GetInt("equipment1"));
        Host.Run(1);
        Act("Setting.SetSlot:GRENADE", "Setting.SetEquip:1");
        Assert.Equal("90", Text("equipDamage"));
        Assert.Equal("- - -", Text("equipRpm"));
        Act("Setting.SetEquip:-1");
        Assert.Equal("Frag", Text("equipName2"));
        Assert.Equal(0, PlayerPrefs.GetInt("equipment2"));
        Act("Setting.SetSlot:PRIMARY");
        Assert.Equal("PRIMARY", Text("equipSlot"));
    }

    [Fact]
    public void SprayPlotAppearsDotByDotAndLocksTheSlotsMeanwhile()
    {
        Boot();
        Setting setting = Find<Setting>();
        // The plot shows 1 to 3 dots at once, about 9 to 13 after 0.3 s, and 25 by 0.9 s. Until it
        // finishes the slot buttons are disabled and a slot change is ignored, but SetEquip still
        // changes the weapon.
        Act("Setting.SetEquip:2");
        Transform plotArea = Program.Shown("equipAccuracy").transform;
        int Dots() => Host.objects.Count(g => g.activeInHierarchy && g.transform.parent == plotArea);
        Assert.InRange(Dots(), 1, 3);
        Host.Run(0.3f);
        Assert.InRange(Dots(), 9, 13);
        Assert.False(setting.primaryBtn.enabled);
        Act("Setting.SetSlot:GRENADE", "Setting.SetEquip:1");
        Assert.Equal("PRIMARY", Text("equipSlot"));
        Assert.Equal("25 + 1", Text("equipMagazine"));
        Host.Run(0.6f);
        Assert.Equal(25, Dots());
        Assert.True(setting.grenadeBtn.enabled);
        Act("Setting.SetSlot:GRENADE");
        Assert.Equal("GRENADE", Text("equipSlot"));
    }

    [Fact]
    public void MatchSettingsAreClampedAndRefreshedAfterALevelLoad()
    {
        Boot();
        // Allies −10 holds at 1, foes +2 give 7, and skill +10 holds at 10, worth 650 exp; skill
        // −20 holds at 1, worth 80.
        Act("MainMenu.SetAllesNum:-10", "MainMenu.SetFoesNum:2", "MainMenu.SetAiSkill:10", "MainMenu.SetMapNum:1");
        Assert.Equal("1", Text("allesNumText"));
        Assert.Equal("7", Text("foesNumText"));
        Assert.Equal("10<size=32> exp:650</size>", Text("aiSkillText"));
        Assert.Equal("Map2", Program.Shown("mapIconLarge").GetComponent<RawImage>().texture.name);
        Act("MainMenu.SetAiSkill:-20", "MainMenu.SetMapNum:9");
        Assert.Equal("1<size=32> exp:80</size>", Text("aiSkillText"));
        Assert.Equal("Map3", Program.Shown("mapIcon").GetComponent<RawImage>().texture.name);
        // The label is blanked before loading level 2, so the load itself must write it again,
        // along with the default score limit of 15.
        Program.Shown("allesNumText").GetComponent<Text>().text = "";
        Application.LoadLevel(2);
        Host.Frame(1 / 60f);
        Assert.Equal(2, Host.level);
        Assert.Equal("1", Text("allesNumText"));
        Assert.Equal("15", Text("scoreLimit"));
    }

    [Fact]
    public void ScoreLimitStepsOnOneFiveAndTensUpToFifty()
    {
        Boot();
        // From 15, four steps down end at 1 and hold there. One step up gives 5, and ten more stop
        // at 50.
        Act("MainMenu.SetScoreLimit:-1", "MainMenu.SetScoreLimit:-1", "MainMenu.SetScoreLimit:-1", "MainMenu.SetScoreLimit:-1");
        Assert.Equal(1, Setting.scoreLimit);
        Act("MainMenu.SetScoreLimit:1");
        Assert.Equal("5", Text("scoreLimitInRoom"));
        Act(Enumerable.Repeat("MainMenu.SetScoreLimit:1", 10).ToArray());
        Assert.Equal("50", Text("scoreLimit"));
    }

    [Fact]
    public void NameAndRegionAreSavedAndGivenToPhoton()
    {
        Boot();
        // The type: action writes into the name field before ChangePlayerName reads it. An unknown
        // region is still saved and shown, but Photon keeps the last known region.
        Act("type:nameTxt:Bob", "MainMenu.ChangePlayerName", "MainMenu.ChangePlayerRegion:AU");
        Assert.Equal("Bob", PlayerPrefs.GetString("player_name"));
        Assert.Equal("Bob", PhotonNetwork.playerName);
        Assert.Equal(CloudRegionCode.au, PhotonNetwork.region);
        Act("MainMenu.ChangePlayerRegion:MARS");
        Assert.Equal("MARS", PlayerPrefs.GetString("region"));
        Assert.Equal("MARS", Text("regionTxt"));
        Assert.Equal(CloudRegionCode.au, PhotonNetwork.region);
    }

    [Fact]
    public void GameSpeedStaysWithinHalfAndFive()
    {
        Boot();
        // Each step adds its argument to the time scale, which starts at 1: +0.5 gives 1.5, three
        // −0.5 steps stop at 0.5, and +10 stops at 5.
        Act("Setting.SetTimeScale:0.5");
        Assert.Equal("1.5", Text("timeScaleTxt"));
        Act("Setting.SetTimeScale:-0.5", "Setting.SetTimeScale:-0.5", "Setting.SetTimeScale:-0.5");
        Assert.Equal(0.5f, Time.timeScale);
        Act("Setting.SetTimeScale:10");
        Assert.Equal("5", Text("timeScaleTxt"));
    }

    [Fact]
    public void LayoutEditorMovesSavesResetsAndAppliesPositions()
    {
        Boot();
        Act("Setting.ButtonPositionSetting:true");
        Assert.False(GameObject.Find("MainMenuPanel"));
        // The editor is scaled to half, so a drag of 10,−4 stores 20,−8: the drag delta is divided
        // by the editor's scale.
        GameObject.Find("ButtonLayoutEditor(Clone)").transform.localScale = new Vector3(0.5f, 0.5f, 1);
        Act("drag:FireButton:10,-4", "ButtonPositionSettingCloser.Close");
        Assert.Equal(20, PlayerPrefs.GetFloat("buttonPosition_FireButton_x"));
        Assert.Equal(-8, PlayerPrefs.GetFloat("buttonPosition_FireButton_y"));
        Assert.True(GameObject.Find("MainMenuPanel"));
        Assert.False(GameObject.Find("ButtonLayoutEditor(Clone)"));
        Act("Setting.ButtonPositionSetting:true");
        Assert.Equal(new Vector2(20, -8).ToString(), ((RectTransform)Program.Shown("FireButton").transform).anchoredPosition.ToString());
        // Reset removes the saved keys, so the next editor opens with the button back at zero.
        Act("ButtonPositionSettingCloser.Reset", "Setting.ButtonPositionSetting:true");
        Assert.False(PlayerPrefs.HasKey("buttonPosition_FireButton_x"));
        Assert.Equal(Vector2.zero.ToString(), ((RectTransform)Program.Shown("FireButton").transform).anchoredPosition.ToString());
    }

    [Fact]
    public void BattleLogSwitchTogglesTheMenuState()
    {
        Boot();
        // uiState is private and read by reflection; the switch toggles it between battleLog and
        // the empty string.
        FieldInfo state = typeof(MainMenu).GetField("uiState", BindingFlags.Instance | BindingFlags.NonPublic);
        Act("MainMenu.SwitchBattleLog");
        Assert.Equal("battleLog", state.GetValue(Find<MainMenu>()));
        Act("MainMenu.SwitchBattleLog");
        Assert.Equal("", state.GetValue(Find<MainMenu>()));
    }
}
