/*
 * Checks the demo match behind the menu and the bot AI it runs, through MainMenu's static tables
 * lineOfFire, lookPos, offlineScore, foesTf, alliesTf and bloodFxTf. Tests boot, in some cases
 * switch the demo maps off and place their own layer-10 boxes, then run the host so the AI fills
 * those tables. Keys are either a bot name with a suffix or an ally number and a foe number joined
 * by an underscore, in that order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class MatchTests : GameTest
{
    /// <summary>
    /// Tag A holds the allied bots and tag B the foes.
    /// </summary>
    private static GameObject[] Bots(string tag)
    {
        return GameObject.FindGameObjectsWithTag(tag);
    }

    /// <summary>A scene you place: the demo map off, and layer-10 boxes of your own.</summary>
    private static void ClearDemoMap()
    {
        Find<MainMenu>().demoMaps.ToList().ForEach(m => m.SetActive(false));
    }

    [Fact]
    public void DemoMatchRunsBehindTheMenu()
    {
        Boot();
        MainMenu menu = Find<MainMenu>();
        // Exactly one demo map is active, the one demoMapNum picks, and the loaded lightmaps are
        // that map's group by name prefix.
        Assert.Equal(new[] { menu.demoMaps[menu.demoMapNum] }, menu.demoMaps.Where(m => m.activeSelf));
        string[] group = Scene.Lightmaps.Where(n => n.StartsWith(menu.demoMapNum == 0 ? "DemoA" : "DemoB")).ToArray();
        Assert.Equal(group, LightmapSettings.lightmaps.Select(l => l.lightmapFar.name));
        // Tag A lists ALY_2 to ALY_5 only. Foes wear EnemyMaterial, while allies keep
        // BodyMaterial.
        Assert.Equal(new[] { "ALY_2", "ALY_3", "ALY_4", "ALY_5" }, Bots("A").Select(g => g.name));
        Assert.Equal(new[] { "FOE_1", "FOE_2", "FOE_3", "FOE_4", "FOE_5" }, Bots("B").Select(g => g.name));
        Assert.All(Bots("B"), g => Assert.Equal("EnemyMaterial", g.GetComponent<PlayerController>().body.material.name));
        Assert.Equal("BodyMaterial", Bots("A")[0].GetComponent<PlayerController>().body.material.name);
        // Each bot is the child of a NavMeshAgent object, which is why the tests move bots through
        // their parent.
        Assert.All(Bots("A").Concat(Bots("B")), g => Assert.True(g.transform.parent.GetComponent<NavMeshAgent>()));
        Assert.Equal(0, MainMenu.offlineScore["FOE_3_death"]);
        Assert.False(MainMenu.lineOfFire["ALY_1_isDead"]);
        Assert.Equal(12, MainMenu.bloodFxTf.Length);
        // Line of fire is recorded per ally-foe pair, as 1_5 and 5_1 show.
        Assert.True(MainMenu.lineOfFire["1_5"]);
        Assert.True(MainMenu.lineOfFire["5_1"]);
        Vector3 look = menu.demoMapNum == 0 ? new Vector3(0, 1.6f, 14.5f) : new Vector3(19.5f, 1.6f, 0);
        Assert.True(Vector3.Distance(look, MainMenu.lookPos["ALY_2"]) < 0.01f);
        Assert.True(Vector3.Distance(look, MainMenu.lookPos["FOE_4"]) < 0.01f);
        Transform cam = Camera.main.transform;
        Assert.True(Vector3.Distance(new Vector3(0.5f, 1.6f, -1), cam.position) < 0.05f);
        Assert.True(Setting.isFaded && Setting.fadeTex.color.a == 0);
        // With every ally but the first untagged, a new DemoCamera follows the one that remains.
        // It sits 1.6 up, 1 behind and 0.5 to the right of that bot.
        Bots("A").Skip(1).ToList().ForEach(g => g.tag = "Untagged");
        DemoCamera lone = new GameObject("LoneCamera").AddComponent<DemoCamera>();
        lone.txtMexh = Camera.main.GetComponent<DemoCamera>().txtMexh;
        Host.Run(1);
        Transform bot = Bots("A")[0].transform;
        Assert.True(Vector3.Distance(bot.position + Vector3.up * 1.6f - bot.forward + bot.right * 0.5f, lone.transform.position) < 0.05f);
        NoExceptions();
    }

    [Fact]
    public void LineOfFireNeedsALivingPairAndNoLayer10WallBetween()
    {
        Boot();
        ClearDemoMap();
        // FOE_1 stands behind a layer-10 wall and FOE_2 behind a layer-0 box. Only the wall
        // blocks, so ALY_2 loses FOE_1 (2_1) and keeps FOE_2 (2_2).
        MainMenu.foesTf[1].parent.position = new Vector3(0, 0, 10);
        Scene.Box("Wall", null, new Vector3(0, 1.6f, 5), new Vector3(4, 4, 1), 10);
        Scene.Box("Glass", null, new Vector3(0, 1.6f, -5), new Vector3(4, 4, 1), 0);
        MainMenu.foesTf[2].parent.position = new Vector3(0, 0, -10);
        MainMenu.lineOfFire["FOE_3_isDead"] = true;
        MainMenu.lineOfFire["ALY_4_isDead"] = true;
        // A dead bot on either side closes its pairs, here 2_3 and 4_4, while 5_4 stays open.
        Host.Run(0.1f);
        Assert.False(MainMenu.lineOfFire["2_1"]);
        Assert.True(MainMenu.lineOfFire["2_2"]);
        Assert.False(MainMenu.lineOfFire["2_3"]);
        Assert.False(MainMenu.lineOfFire["4_4"]);
        Assert.True(MainMenu.lineOfFire["5_4"]);
    }

    [Fact]
    public void LookPositionIsTheFarthestWallHitAndAMovingBotSkipsTheRaysBehind()
    {
        Boot();
        ClearDemoMap();
        // Four layer-10 walls enclose the bots. The south wall at z −30 is the farthest hit, so
        // ALY_2's look point lands on its near face at z −29.5, at eye height 1.6.
        Scene.Box("North", null, new Vector3(0, 2, 10), new Vector3(60, 4, 1), 10);
        Scene.Box("South", null, new Vector3(0, 2, -30), new Vector3(60, 4, 1), 10);
        Scene.Box("East", null, new Vector3(8, 2, 0), new Vector3(1, 4, 60), 10);
        Scene.Box("West", null, new Vector3(-8, 2, 0), new Vector3(1, 4, 60), 10);
        Host.Run(0.1f);
        Assert.True(Vector3.Distance(new Vector3(0, 1.6f, -29.5f), MainMenu.lookPos["ALY_2"]) < 0.01f);
        // Once ALY_2 walks toward +z and faces yaw 0, the ray straight behind is skipped and the
        // look point leaves the south wall.
        MainMenu.alliesTf[2].parent.GetComponent<NavMeshAgent>().SetDestination(new Vector3(0, 0, 8));
        Host.Run(0.5f);
        Vector3 look = MainMenu.lookPos["ALY_2"];
        Assert.True(look.z > -29, "the wall straight behind is skipped: " + look);
        Assert.Equal(0, MainMenu.alliesTf[2].parent.eulerAngles.y, 2);
    }

    [Fact]
    public void DebugViewShowsAllyThreeAndDrawsEveryQueuedLine()
    {
        Boot();
        // Debug mode fills debugText with ally three's stats and shows the demo camera's text
        // mesh. After half a second the vertex queue has been drained into GL lines.
        Act("Setting.DebugMode");
        Host.Run(0.5f);
        Assert.StartsWith("hp:100\nskill:8\nweapon:AKS-74U\n  damage:30\n", Text("debugText"));
        Assert.Contains("  magazine:30/30\n", Text("debugText"));
        Assert.True(Camera.main.GetComponent<DemoCamera>().txtMexh.activeSelf);
        FieldInfo queue = typeof(DemoCamera).GetField("verts", BindingFlags.Instance | BindingFlags.NonPublic);
        Assert.Empty((List<Vector3[]>)queue.GetValue(Camera.main.GetComponent<DemoCamera>()));
        // 20 ally marks, 5 clear pairs of ally 3, its 8 rays and 8 velocity lines, 18 facing lines.
        Assert.Equal(59, GL.lines.Count);
    }

    [Fact]
    public void OfflineMatchLoadsTheMapWithTheChosenBotsAtTheCyclePace()
    {
        Boot();
        // Starting the offline game removes this tagged Grenade and disables the demo bots before
        // any level loads.
        GameObject grenade = new GameObject("Grenade") { tag = "Grenade" };
        PlayerController demoBot = Bots("B")[0].GetComponent<PlayerController>();
        // Allies −2 and foes +1 on map index 2 load level 3. The 9 players are the player, two
        // allied bots and six foes.
        Act("MainMenu.SetAllesNum:-2", "MainMenu.SetFoesNum:1", "MainMenu.SetMapNum:2", "MainMenu.JoinOfflineGame");
        Assert.False(demoBot.enabled);
        Assert.False(grenade);
        Assert.False(Setting.isDemo);
        Host.Run(1.5f);
        Assert.Equal(3, Host.level);
        Assert.False(GameObject.Find("MainMenuPanel"));
        Assert.True(GameObject.Find("HUD"));
        Assert.True(GameObject.Find("Joystick"));
        Assert.Equal(9, Host.objects.Count(g => g.GetComponent<PlayerController>()));
        Assert.Equal(new[] { "ALY_2", "ALY_3" }, Bots("A").Select(g => g.name));
        Assert.Equal(6, Bots("B").Length);
        bool mixed = false;
        // Within 40 frames the pairs 1_1 and 3_6 differ at least once, which the test reads as one
        // pass being spread over several frames.
        for (int f = 0; f < 40; f++)
        {
            Host.Frame(1 / 60f);
            mixed |= MainMenu.lineOfFire["1_1"] != MainMenu.lineOfFire["3_6"];
        }
        Assert.True(mixed, "one pass spreads over frames");
        Assert.True(Setting.fadeTex.color.a < 0.01f);
        NoExceptions();
    }

    [Fact]
    public void BloodTakesThePoolAsARingAndTurnsItselfOff()
    {
        Boot();
        // The 12 pooled blood effects are used as a ring. The first call takes slot 1 and the
        // twelfth wraps to slot 0, and each effect turns off between 0.5 and 0.7 s after it
        // starts.
        Host.Run(1);
        Assert.All(MainMenu.bloodFxTf, b => Assert.False(b.gameObject.activeSelf));
        for (int i = 1; i <= 12; i++) MainMenu.ShowBlood(new Vector3(i, 0, 0));
        Assert.Equal(1, MainMenu.bloodFxTf[1].position.x);
        Assert.Equal(12, MainMenu.bloodFxTf[0].position.x);
        Assert.All(MainMenu.bloodFxTf, b => Assert.True(b.gameObject.activeSelf));
        Host.Run(0.5f);
        Assert.True(MainMenu.bloodFxTf[5].gameObject.activeSelf);
        Host.Run(0.2f);
        Assert.False(MainMenu.bloodFxTf[5].gameObject.activeSelf);
    }
}
