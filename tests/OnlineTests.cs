/*
 * Exercises the menu's online paths end to end against shared static state. Each test that needs
 * rooms seeds PhotonNetwork.rooms through Room before Boot. It then triggers menu methods or GUI
 * buttons with Act and advances the host with Host.Run or Host.Frame. Assertions read the joined
 * room, loaded level, player name, GUI lines and scene objects rather than return values.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class OnlineTests : GameTest
{
    /// <summary>
    /// Every seeded room has level 1, which the join tests rely on when they assert Host.level.
    /// </summary>
    private static void Room(string name, int players, int max)
    {
        PhotonNetwork.rooms.Add(new RoomInfo { name = name, playerCount = players, maxPlayers = max, level = 1 });
    }

    [Fact]
    public void WithoutInternetOnlyTheAlertShowsAndTheMenuStaysUnlocked()
    {
        Boot();
        // With no reachability the join attempt only shows the alert: no connection is made and
        // the demo flag stays set.
        Application.internetReachability = NetworkReachability.NotReachable;
        Act("MainMenu.JoinOnlineGame:");
        Host.Run(2);
        Assert.Equal("Please check your internet connection", Text("alertTxt"));
        Assert.False(PhotonNetwork.connected);
        Assert.True(Setting.isDemo);
        // Repeating the same action after reachability returns must reach a room, which proves the
        // failed attempt left nothing locked.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Act("MainMenu.JoinOnlineGame:");
        Host.Run(2);
        Assert.NotNull(PhotonNetwork.room);
    }

    [Fact]
    public void QuickMatchCreatesATenPlayerRoomWhenNoneIsOpenAndSpawnsThePlayer()
    {
        // A full 4/4 room is seeded so quick match has to skip it and create its own room. The
        // unchanged count of 4 checked below confirms nobody joined it.
        Room("Full,1", 4, 4);
        Boot();
        Act("MainMenu.JoinOnlineGame:");
        Assert.False(Setting.isDemo);
        Host.Run(2);
        RoomInfo room = PhotonNetwork.room;
        // The created name is "TDM," plus 36 lowercase hex-or-dash characters, the length of a
        // GUID string.
        Assert.Matches("^TDM,[0-9a-f-]{36}$", room.name);
        Assert.Equal(10, room.maxPlayers);
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.Equal(4, PhotonNetwork.rooms[0].playerCount);
        Assert.Equal(Setting.mapNum, Host.level);
        Assert.InRange(Setting.mapNum, 1, Scene.MapCount);
        Assert.StartsWith("Guest", PhotonNetwork.playerName);
        Assert.True(GameObject.Find("ALY_1(Clone)"));
        Assert.False(GameObject.Find("MainMenuPanel"));
        Assert.True(GameObject.Find("HUD") && GameObject.Find("Joystick"));
        NoExceptions();
    }

    [Fact]
    public void QuickMatchJoinsAnOpenRoomAndLoadsItsLevel()
    {
        Room("Open,1", 2, 10);
        PlayerPrefs.SetString("player_name", "Ann");
        Boot();
        // The local map choice of 3 is overridden by the joined room's level, so Host.level ends
        // as 1.
        Setting.mapNum = 3;
        Act("MainMenu.JoinOnlineGame");
        Host.Run(2);
        Assert.Equal("Open,1", PhotonNetwork.room.name);
        // The seeded 2 players plus this client give 3.
        Assert.Equal(3, PhotonNetwork.room.playerCount);
        Assert.False(PhotonNetwork.isMasterClient);
        Assert.Equal(1, Host.level);
        Assert.Equal("Ann", PhotonNetwork.playerName);
        Assert.Single(PhotonNetwork.rooms);
    }

    [Theory]
    [InlineData("My,Room", "My Room,")]
    [InlineData("", "TDM,")]
    public void NamedRoomIsCreatedWithCommasMadeSpaces(string typed, string prefix)
    {
        Boot();
        Act("type:roomNameTxt:" + typed, "MainMenu.CreateOnlineRoom");
        Host.Run(2);
        Assert.StartsWith(prefix, PhotonNetwork.room.name);
        Assert.Equal(prefix.Length + 36, PhotonNetwork.room.name.Length);
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.True(GameObject.Find("ALY_1(Clone)"));
    }

    [Fact]
    public void RoomBrowserListsRoomsAndJoinsOnlyOneThatIsNotFull()
    {
        Room("Alpha,1", 3, 10);
        Room("Full,2", 4, 4);
        Room("A very long room name over twenty four,3", 1, 8);
        Boot();
        Act("MainMenu.Browse");
        // Opening the browser mutes audio and dims the fade texture to 0.25.
        Assert.Equal(0, AudioListener.volume);
        Assert.Equal(0.25f, Setting.fadeTex.color.r);
        // Each label is the name up to its first comma, cut to 24 characters, followed by
        // players/max.
        Assert.Equal(new[] { "label: US", "button: Alpha 3/10", "button: Full 4/4", "button: A very long room name ov 1/8", "button: Back" }, Host.gui);
        // Pressing the full room joins nothing.
        Act("gui:Full 4/4");
        Host.Run(2);
        Assert.Null(PhotonNetwork.room);
        Act("gui:Alpha 3/10");
        Host.Run(2);
        Assert.Equal("Alpha,1", PhotonNetwork.room.name);
        Assert.Equal(1, Host.level);
        Assert.Equal(3, PhotonNetwork.rooms.Count);
        Assert.Empty(Host.gui);
    }

    [Fact]
    public void TouchDragsScrollTheListAndAreNotTaps()
    {
        for (int i = 0; i < 10; i++) Room("Alpha," + i, 3, 10);
        Boot();
        Act("MainMenu.Browse");
        Input.touches = new[] { new Touch { phase = TouchPhase.Began } };
        Host.Frame(1 / 60f);
        Input.touches = new[] { new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(0, 40) } };
        Host.Frame(1 / 60f);
        Input.touches = new Touch[0];
        // A touch that begins and then moves 40 up shifts scrollPos by -40.
        Assert.Equal(-40, Find<MainMenu>().scrollPos);
        // A button press right after the drag still joins no room.
        Act("gui:Alpha 3/10");
        Host.Run(1);
        Assert.Null(PhotonNetwork.room);
    }

    [Fact]
    public void BackLeavesExactlyOneWorkingMenu()
    {
        Boot();
        Act("MainMenu.Browse");
        // With no seeded rooms the browser shows a placeholder button.
        Assert.Contains("button: no game available", Host.gui);
        Act("gui:Back");
        Host.Run(2);
        Assert.False(PhotonNetwork.connected);
        // Back must disconnect, leave exactly one MainMenu object, restore volume to 1 and return
        // to level 0.
        Assert.Single(Host.objects, g => g.GetComponent<MainMenu>());
        Assert.Equal(1, AudioListener.volume);
        Assert.Equal(0, Host.level);
        Assert.True(GameObject.Find("MainMenuPanel"));
        Assert.Equal(4, GameObject.FindGameObjectsWithTag("A").Length);
        NoExceptions();
    }
}
