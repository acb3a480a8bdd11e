/*
 * Exercises the in-match code: HUD texts and bars, kill and death messages, the red border and
 * fade, touch controls, the weapon, grenades and the kill camera. It asserts on static Setting
 * fields and on component state. Each test boots the menu scene first, either directly or through
 * Weapon. It then advances time with Host.Frame or Host.Run so that coroutines and per-frame
 * updates act between asserts. Weapon and Grenade assemble objects by hand and fill the fields the
 * scripts read. Reflection reaches private members where a test needs them.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InMatchTests : GameTest
{
    /// <summary>
    /// Rich-text opening tag that the HUD wraps around zero padding; each expected string closes it
    /// with &lt;/color&gt;.
    /// </summary>
    private const string Dim = "<color=#ffffff30>";

    /// <summary>
    /// A null parent leaves the new object at the scene root, which is how the Player and Killer
    /// objects are placed.
    /// </summary>
    private static GameObject Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    /// <summary>A weapon built as its prefab would be, held by a player, in the started menu scene.</summary>
    private static EquipmentScript Weapon()
    {
        // Boot runs first so the HUD statics that Initialize and Fire write into, such as
        // Setting.amoTxt, already exist.
        Boot();
        GameObject go = new GameObject("Weapon");
        Animation anm = go.AddComponent<Animation>();
        // These are the clip names the script plays, and their lengths set how long the draw and
        // reloads take in the tests' timed checks.
        foreach ((string clip, float length) in new[] { ("draw", 0.5f), ("fire", 0.1f), ("reload", 2f), ("tacticalReload", 1.5f) })
        {
            anm.AddClip(new AnimationClip { length = length }, clip);
        }
        go.AddComponent<AudioSource>();
        EquipmentScript w = go.AddComponent<EquipmentScript>();
        // The weapon test expects cockingSound as the first sound a shot plays, read from
        // audio.played[0].
        w.reloadSound = new AudioClip { name = "reload", length = 1 };
        w.cockingSound = new AudioClip { name = "cock", length = 0.5f };
        // Both flags are set for the paths the weapon test asserts on after a shot: the fire
        // animation and the slide moving to slideBackPos.
        w.isPlayFireAnm = w.isPlayBoltAction = true;
        w.mzlFlsPoint = Child("MuzzlePoint", go.transform).transform;
        w.slide = Child("Slide", go.transform).transform;
        w.slideBackPos = new Vector3(0, 0, -0.05f);
        // ADS changes this camera's fieldOfView, from 60 to 40 and back in the weapon test.
        w.cam = Child("WeaponCamera", go.transform).AddComponent<Camera>();
        w.equipmentAxis = Child("Axis", go.transform).transform;
        // Axis2 is nested under Axis, and its local x offset decides whether the reticle shows
        // while aiming.
        w.equipmentAxis2 = Child("Axis2", w.equipmentAxis).transform;
        w.reticle = Child("Reticle", go.transform);
        w.gunObj = Child("Gun", go.transform);
        // The holding player is a separate root object, not a child of the weapon.
        w.pc = Child("Player", null).AddComponent<PlayerController>();
        return w;
    }

    /// <summary>
    /// Starts the Reload coroutine on the weapon and runs the host for the given time, so the
    /// reload may still be in progress on return; callers run more time to see it finish.
    /// </summary>
    private static void Reload(EquipmentScript w, float seconds)
    {
        w.StartCoroutine(w.Reload());
        Host.Run(seconds);
    }

    [Fact]
    public void HudTextsArePaddedAndBarsScaled()
    {
        Boot();
        // With 5 hp the text pads to three digits with the two zeros dimmed. The bar width of 19
        // is 5/100 of the 380 that the ammo bar assertion uses.
        Setting.UpdateHpText(5);
        Assert.Equal("+" + Dim + "00</color>5", Setting.hpTxt.text);
        Assert.Equal(19, Setting.hpBar.sizeDelta.x, 3);
        Setting.UpdateHpText(100);
        Assert.Equal("+100", Setting.hpTxt.text);
        // Negative hp shows as a dimmed 000 with no visible digit, and the bar width is 0.
        Setting.UpdateHpText(-4);
        Assert.Equal("+" + Dim + "000</color>", Setting.hpTxt.text);
        Assert.Equal(0, Setting.hpBar.sizeDelta.x);
        // The arguments are the magazine count, its capacity and the reserve. 7 pads to 007 with
        // two dimmed zeros, the reserve 120 follows the slash, and the bar is 7/31 of 380.
        Setting.UpdateAmoText(7, 31, 120);
        Assert.Equal(Dim + "00</color>7/120", Setting.amoTxt.text);
        Assert.Equal(7 / 31f * 380, Setting.amoBar.sizeDelta.x, 3);
        Setting.UpdateEquipmentNameText("M9");
        Assert.Equal("M9", Setting.nameTxt.text);
        // Grenade counts pad to two digits, and a count of zero shows both digits dimmed with
        // nothing after the tag.
        Setting.UpdateGrenadeTxt(2);
        Assert.Equal(Dim + "0</color>2", Setting.greTxt.text);
        Setting.UpdateGrenadeTxt(0);
        Assert.Equal(Dim + "00</color>", Setting.greTxt.text);
        // 120 frames of shrinking drive the crosshair to its floor: the up and left arms rest 60
        // from the centre and the right arm is hidden.
        for (int i = 0; i < 120; i++)
        {
            Setting.UpdateCrosshairSize(-2);
            Host.Frame(1 / 60f);
        }
        Assert.Equal(60, Setting.crosshairUp.localPosition.y, 1);
        Assert.Equal(-60, Setting.crosshairLeft.localPosition.x, 1);
        Assert.False(Setting.crosshairRight.gameObject.activeSelf);
        // A positive step shows the arms again and puts the right arm near x 55 within the same
        // call, without running a frame.
        Setting.UpdateCrosshairSize(1);
        Assert.True(Setting.crosshairDown.gameObject.activeSelf);
        Assert.Equal(55, Setting.crosshairRight.localPosition.x, 0);
    }

    [Fact]
    public void MessagesOpenAndCloseOnTheirTimers()
    {
        Boot();
        // The death message opens at once and stays until HideDeathMessage. The weapon is shown in
        // the #ff4500 tag that the kill log also uses for the other side.
        Setting.ShowDeathMessage("Bob", "M9");
        Assert.True(Setting.deathMessageGo.activeSelf);
        Assert.Equal("killed you with their [<color=#ff4500>M9</color>]", Setting.killEquipmentTxt.text);
        Setting.HideDeathMessage();
        Assert.False(Setting.deathMessageGo.activeSelf);
        // The kill message puts the weapon in brackets before the victim's name. It is at full
        // height after 2.5 s and has shrunk to almost nothing by 4 s.
        Setting.ShowKillMessage("Eve", "AK-12");
        Assert.Equal("[AK-12]<color=#ff4500>Eve</color>", Setting.deathNameTxt.text);
        Host.Run(2.5f);
        Assert.Equal(1, Setting.killMessageRt.localScale.y, 2);
        Host.Run(1.5f);
        Assert.True(Setting.killMessageRt.localScale.y < 0.01f);
        // Boot leaves the demo state on, and in that state ShowKillLog leaves the log empty;
        // clearing isDemo lets it write.
        Setting.ShowKillLog("Ann", "G17", "Eve", true);
        Assert.Equal("", Setting.killLogTxt.text);
        Setting.isDemo = false;
        // The last flag picks the colours: false gives a #ff4500 killer and a #00bfff victim,
        // while true gives a #00bfff killer.
        Setting.ShowKillLog("Ann", "G17", "Eve", false);
        Assert.Equal("<color=#ff4500>Ann</color>[G17]<color=#00bfff>Eve</color>", Setting.killLogTxt.text);
        Setting.ShowKillLog("Ann", "G17", "Eve", true);
        Assert.StartsWith("<color=#00bfff>Ann", Setting.killLogTxt.text);
        // The kill log holds longer than the kill message: it is at full height 3.5 s after the
        // last entry and has collapsed by 4.5 s.
        Host.Run(3.5f);
        Assert.Equal(1, Setting.killLogRt.localScale.y, 2);
        Host.Run(1);
        Assert.True(Setting.killLogRt.localScale.y < 0.01f);
        // Join and leave lines reuse the kill log text. The third flag selects joined or left, the
        // second picks the team colour, and a leave line carries no colour.
        Setting.ShowJoinAndDisconnectLog("Sam", true, true);
        Assert.Equal("<color=#00bfff>Sam</color> has joined to your team", Setting.killLogTxt.text);
        Setting.ShowJoinAndDisconnectLog("Sam", false, true);
        Assert.Equal("<color=#ff4500>Sam</color> has joined to enemy team", Setting.killLogTxt.text);
        Setting.ShowJoinAndDisconnectLog("Sam", false, false);
        Assert.Equal("Sam has left the game", Setting.killLogTxt.text);
        Setting.ScopeView(true);
        Assert.True(Setting.scopeView.activeSelf);
    }

    [Fact]
    public void RedBorderFadesToAFifthAndTheFadeSetsIsFaded()
    {
        Boot();
        // After Boot the vignette alpha rests at 0.2.
        Assert.Equal(0.2f, Setting.vigTex.color.a);
        // From 0.9 the alpha falls toward 0.2 at roughly 1 per second: about 0.6 after 0.3 s, and
        // back at 0.2 by 1.4 s.
        Setting.vigTex.color = new Color(1, 0, 0, 0.9f);
        Host.Run(0.3f);
        Assert.Equal(0.6f, Setting.vigTex.color.a, 1);
        // With fadeDir 1, fadeTex fades in. isFaded is still false after 0.5 s and true by 1.1 s,
        // once the alpha has reached 1.
        Setting.fadeDir = 1;
        Host.Run(0.5f);
        Assert.False(Setting.isFaded);
        Host.Run(0.6f);
        Assert.Equal(0.2f, Setting.vigTex.color.a);
        Assert.Equal(1, Setting.fadeTex.color.a);
        Assert.True(Setting.isFaded);
    }

    [Fact]
    public void TouchControlsSetFlagsAndTheStickStartsOnlyInTheLeftThird()
    {
        Boot();
        Setting setting = Find<Setting>();
        // Each touch button handler raises its own static flag.
        setting.AdsFlag();
        setting.FireFlag();
        setting.SprintFlag(true);
        Assert.True(Setting.adsFlag && Setting.fireFlag && Setting.sprintFlag);
        JoyStick stick = Find<MainMenu>().joystickGo.GetComponent<JoyStick>();
        stick.gameObject.SetActive(true);
        Canvas canvas = stick.GetComponent<Canvas>();
        // The canvas is switched off first, so that it turning on shows a touch has started the
        // stick.
        canvas.enabled = false;
        // A touch at x 900 leaves the stick hidden. A touch at x 100 starts it and moves the base
        // to the touch point.
        Input.touches = new[] { new Touch { fingerId = 3, phase = TouchPhase.Began, position = new Vector2(900, 100) } };
        Host.Frame(1 / 60f);
        Assert.False(canvas.enabled);
        Input.touches = new[] { new Touch { fingerId = 4, phase = TouchPhase.Began, position = new Vector2(100, 100) } };
        Host.Frame(1 / 60f);
        Assert.True(canvas.enabled);
        Assert.Equal(new Vector3(100, 100, 0).ToString(), stick.baseRt.localPosition.ToString());
        // Dragging 400 px right stops the knob 0.15 × Screen.width right of the base, and
        // deltaPos.x reaches 1, the full deflection.
        Input.touches = new[] { new Touch { fingerId = 4, phase = TouchPhase.Moved, position = new Vector2(500, 100) } };
        Host.Run(0.5f);
        Assert.Equal(100 + 0.15f * Screen.width, stick.stickRt.localPosition.x, 2);
        Assert.Equal(1, JoyStick.deltaPos.x, 2);
        // Ending the touch hides the stick at once, but deltaPos eases back: above 0.5 after one
        // frame and near 0 after half a second with no touches.
        Input.touches = new[] { new Touch { fingerId = 4, phase = TouchPhase.Ended } };
        Host.Frame(1 / 60f);
        Assert.False(canvas.enabled);
        Assert.True(JoyStick.deltaPos.x > 0.5f);
        Input.touches = new Touch[0];
        Host.Run(0.5f);
        Assert.Equal(0, JoyStick.deltaPos.x, 2);
    }

    [Fact]
    public void WeaponFiresReloadsSuppliesAndAims()
    {
        EquipmentScript w = Weapon();
        // Initialize(0, 1) loads the M4A1: a 31-round load, a 124-round reserve, the HUD name and
        // the draw animation.
        w.Initialize(0, 1);
        Assert.Equal(31, w.magAndCamber);
        Assert.Equal(Dim + "0</color>31/124", Setting.amoTxt.text);
        Assert.Equal("M4A1", Setting.nameTxt.text);
        Assert.True(w.animation.IsPlaying("draw"));
        // Half a second lets the 0.5 s draw finish before the first shot.
        Host.Run(0.5f);
        // One shot takes a round, snaps the slide back, plays the cocking sound and starts the
        // fire animation.
        w.Fire();
        Assert.Equal(30, w.magAndCamber);
        Assert.Equal(w.slideBackPos, w.slide.localPosition);
        Assert.Equal(w.cockingSound, w.audio.played[0]);
        Assert.True(w.animation.IsPlaying("fire"));
        // The muzzle flash is on after the second frame following the shot and off again after the
        // third.
        Host.Frame(1 / 60f);
        Host.Frame(1 / 60f);
        Assert.True(Setting.mzlFls.gameObject.activeSelf);
        Host.Frame(1 / 60f);
        Assert.False(Setting.mzlFls.gameObject.activeSelf);
        // While rounds remain, the slide is back at rest within half a second.
        Host.Run(0.5f);
        Assert.Equal(0, w.slide.localPosition.z, 3);
        // With a round still chambered the reload takes the shorter path. The magazine is
        // unchanged at 1.3 s and back to 31 by 1.5 s, and only one round leaves the reserve (124
        // to 123).
        Reload(w, 1.3f);
        Assert.Equal(30, w.magAndCamber);
        Host.Run(0.2f);
        Assert.Equal(31, w.magAndCamber);
        Assert.Equal(123, w.amo);
        // Emptying all 31 rounds leaves the slide locked back.
        for (int i = 0; i < 31; i++) w.Fire();
        Host.Run(0.5f);
        Assert.Equal(w.slideBackPos, w.slide.localPosition);
        // From empty the reload takes longer. Nothing changes by 1.3 s; by 1.9 s there are 30
        // rounds with none chambered, the reserve is 123 − 30 = 93, and the slide is home.
        Reload(w, 1.3f);
        Assert.Equal(0, w.magAndCamber);
        Assert.Equal(w.slideBackPos, w.slide.localPosition);
        Host.Run(0.6f);
        Assert.Equal(30, w.magAndCamber);
        Assert.Equal(93, w.amo);
        Assert.Equal(0, w.slide.localPosition.z, 3);
        // SupplyAmmo adds 25 (93 to 118) and plays a sound. A second call stops at the 124 cap
        // instead of reaching 143.
        w.SupplyAmmo();
        Assert.Equal(118, w.amo);
        Assert.True(w.audio.isPlaying);
        w.SupplyAmmo();
        Assert.Equal(124, w.amo);
        w.ResetAmmo();
        Assert.Equal(31, w.magAndCamber);
        // Aiming hides the gun model, shows the scope overlay and narrows the view from 60 to 40
        // over half a second; releasing reverses all three.
        w.ADS(true);
        Assert.False(w.gunObj.activeSelf);
        Assert.True(Setting.scopeView.activeSelf);
        Host.Run(0.5f);
        Assert.Equal(40, w.cam.fieldOfView, 1);
        w.ADS(false);
        Host.Run(0.5f);
        Assert.Equal(60, w.cam.fieldOfView, 1);
        Assert.True(w.gunObj.activeSelf);
        // Initializing the already initialized weapon as (1, 2), which gives the MAC-11 on a fresh
        // weapon, leaves the HUD name as M4A1.
        w.Initialize(1, 2);
        Assert.Equal("M4A1", Setting.nameTxt.text);
    }

    [Fact]
    public void ReloadSumsWithAShortReserveAndRefusals()
    {
        EquipmentScript w = Weapon();
        w.Initialize(1, 2);
        Assert.Equal("MAC-11", Setting.nameTxt.text);
        // The magazine is full here, and isReloading is false after 2 s.
        Reload(w, 2);
        Assert.False(w.isReloading);
        for (int i = 0; i < 5; i++) w.Fire();
        Host.Run(0.2f);
        // The asserted sums imply a 33-round load. Five shots leave 28, and a reserve of 3 fills
        // that to 31 with 0 left over.
        w.amo = 3;
        Reload(w, 2);
        Assert.Equal(31, w.magAndCamber);
        Assert.Equal(0, w.amo);
        // With an empty reserve, isReloading is false after 2 s.
        Reload(w, 2);
        Assert.False(w.isReloading);
        w.amo = 10;
        for (int i = 0; i < 33; i++) w.Fire();
        Host.Run(0.2f);
        // A second Reload starts half a second into the first. After both, only the 10 rounds the
        // reserve held have moved into the empty magazine.
        Reload(w, 0.5f);
        Reload(w, 2);
        Assert.Equal(10, w.magAndCamber);
        Assert.Equal(0, w.amo);
    }

    [Fact]
    public void ReticleShowsOnlyInsideItsWindowWhileAiming()
    {
        EquipmentScript w = Weapon();
        w.Initialize(0, 0);
        // At an Axis2 x offset of 0.03 the reticle is hidden when not aiming and shown while
        // aiming; at 0.04 it is hidden again.
        w.equipmentAxis2.localPosition = new Vector3(0.03f, 0, 0);
        Host.Frame(1 / 60f);
        Assert.False(w.reticle.activeSelf);
        w.ADS(true);
        Host.Frame(1 / 60f);
        Assert.True(w.reticle.activeSelf);
        w.equipmentAxis2.localPosition = new Vector3(0.04f, 0, 0);
        Host.Frame(1 / 60f);
        Assert.False(w.reticle.activeSelf);
    }

    [Fact]
    public void GrenadeMarkerFollowsItAndDetonationRemovesBoth()
    {
        Boot();
        // Joining an offline match and waiting 1.5 s loads the level that contains MarkerManager,
        // the parent the marker is expected under.
        Act("MainMenu.JoinOfflineGame");
        Host.Run(1.5f);
        PhotonNetwork.connected = true;
        // A thrower and a remote copy play the two ends of one networked grenade.
        Grenade thrower = Grenade(true, new Vector3(2, 1, 5));
        Grenade remote = Grenade(false, new Vector3(0, 0, 0));
        Host.Frame(1 / 60f);
        // One frame after creation, the thrower's marker clone sits under MarkerManager at the
        // thrower's screen position.
        Transform marker = GameObject.Find("GrenadeMarker(Clone)").transform;
        Assert.Equal(GameObject.Find("MarkerManager").transform, marker.parent);
        Vector3 screen = Camera.main.WorldToScreenPoint(thrower.transform.position);
        Assert.Equal(new Vector2(screen.x, screen.y).ToString(), ((RectTransform)marker).anchoredPosition.ToString());
        // One PhotonStream is passed first to the thrower and then to the remote, through the
        // non-public OnPhotonSerializeView. A second later the remote has moved onto the thrower's
        // position and 90° yaw.
        PhotonStream stream = new PhotonStream();
        MethodInfo view = typeof(Grenade).GetMethod("OnPhotonSerializeView", BindingFlags.Instance | BindingFlags.NonPublic);
        thrower.transform.rotation = Quaternion.Euler(0, 90, 0);
        view.Invoke(thrower, new object[] { stream, new PhotonMessageInfo() });
        view.Invoke(remote, new object[] { stream, new PhotonMessageInfo() });
        Host.Run(1);
        Assert.True(Vector3.Distance(thrower.transform.position, remote.transform.position) < 0.01f);
        Assert.Equal(90, remote.transform.eulerAngles.y, 1);
        // Detonate destroys the grenade and its marker, detaches the explosion and leaves it
        // active, and buffers a DetonateTps call. The remote's DetonateTps does the same locally.
        thrower.Detonate();
        Host.Frame(1 / 60f);
        Assert.False(thrower);
        Assert.False(marker);
        Assert.True(thrower.fx.gameObject.activeSelf);
        Assert.Null(thrower.fx.parent);
        Assert.Equal((thrower.pv, "DetonateTps"), (PhotonView.buffered[0].view, PhotonView.buffered[0].method));
        remote.DetonateTps();
        Host.Frame(1 / 60f);
        Assert.False(remote);
        Assert.True(remote.fx.gameObject.activeSelf);
        NoExceptions();
    }

    [Fact]
    public void GrenadeMarkerHidesOutOfRangeAndGoesAfterItsTime()
    {
        Boot();
        Setting.isDemo = false;
        // A marker 25 units ahead of the camera is hidden within a second, and one 5 units ahead
        // shows again on the next frame.
        Grenade far = Grenade(true, Camera.main.transform.position + Camera.main.transform.forward * 25);
        Host.Frame(1 / 60f);
        GameObject marker = (GameObject)typeof(Grenade).GetField("markerGo", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(far);
        Host.Run(1);
        Assert.False(marker.activeSelf);
        far.transform.position = Camera.main.transform.position + Camera.main.transform.forward * 5;
        Host.Frame(1 / 60f);
        Assert.True(marker.activeSelf);
        // By about 3.1 s after creation the marker is destroyed, while the grenade itself remains.
        Host.Run(2.1f);
        Assert.False(marker);
        Assert.True(far);
    }

    private static Grenade Grenade(bool isThrower, Vector3 position)
    {
        GameObject go = new GameObject("Grenade");
        go.transform.position = position;
        Grenade g = go.AddComponent<Grenade>();
        g.isThrower = isThrower;
        g.tf = go.transform;
        g.pv = go.AddComponent<PhotonView>();
        g.fx = Child("Explosion", go.transform).transform;
        g.fx.gameObject.SetActive(false);
        // The marker prefab comes from a fresh GrenadeMarker UI element registered with the host,
        // so a grenade makes clones named GrenadeMarker(Clone).
        g.grenadeMarker = Host.Prefab(Scene.Ui<RectTransform>("GrenadeMarker", null).gameObject);
        return g;
    }

    [Theory]
    [InlineData(20, false, true)]
    [InlineData(3.9f, false, false)]
    [InlineData(3.9f, true, true)]
    public void KillCamSpeedsUpWhenFarOrBlockedAndTurnsToTheKiller(float distance, bool wall, bool faster)
    {
        // The three cases are a killer 20 away (faster), one 3.9 away (normal speed), and one 3.9
        // away behind a wall (faster again). A speed above 3.5 counts as faster.
        Boot();
        GameObject rig = new GameObject("KillCamRig");
        NavMeshAgent agent = rig.AddComponent<NavMeshAgent>();
        KillCam killCam = rig.AddComponent<KillCam>();
        killCam.cam = Child("KillCamera", rig.transform).AddComponent<Camera>();
        killCam.cam.transform.localPosition = new Vector3(0, 1.6f, 0);
        killCam.SetTarget(Child("Killer", null).transform);
        GameObject.Find("Killer").transform.position = new Vector3(distance, 0, 0);
        // The layer-10 wall sits at x 2, between the rig at the origin and the killer on the +x
        // axis.
        if (wall) Scene.Box("Wall", null, new Vector3(2, 1, 0), new Vector3(0.5f, 3, 3), 10);
        Host.Run(0.2f);
        Assert.Equal(faster, agent.speed > 3.5f);
        // After 0.2 s the camera has turned more than 45° toward the killer, and the rig has moved
        // toward it.
        Assert.True(killCam.cam.transform.eulerAngles.y > 45);
        Assert.True(rig.transform.position.x > 0.5f);
    }
}
