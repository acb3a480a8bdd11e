/*
 * Runs the main menu and keeps it alive across scene loads: it sets team sizes, bot skill, score
 * limit, map and Photon region, and starts online quick-match, room creation, room joining or
 * offline games. One coroutine, CreateOfflineRoom, both loads the offline level and then drives
 * bot perception every frame: it fills the static lineOfFire and lookPos tables that other scripts
 * can read. Online entry points run a shared sequence: fade out, swap the menu for the HUD, wait
 * for the Photon lobby, then join or create a room, with OnJoinedRoom finishing the hand-off. The
 * isInProgress flag both blocks a second start while one is under way and keeps the offline AI
 * loop running only while it is false. On first launch the demo map with bots plays behind the
 * menu, because Start begins CreateOfflineRoom while Setting.isDemo is true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class MainMenu : MonoBehaviour
{
    public GameObject tutorialObj;

    public GameObject debugText;
    /// <summary>
    /// Toggled between "battleLog" and empty by SwitchBattleLog.
    /// </summary>
    string uiState;

    public GameObject mainMenuGo;
    public GameObject hudGo;
    public GameObject joystickGo;

    public GameObject playerObj;

    float dt;
    /// <summary>
    /// Set by each start button to refuse a second start. It is cleared once a room or offline
    /// level is ready, and the AI loop in CreateOfflineRoom runs only while it is false.
    /// </summary>
    bool isInProgress;



    public UnityEngine.UI.InputField nameTxt;
    public UnityEngine.UI.Text regionTxt;
    public RectTransform alertTf;
    public UnityEngine.UI.Text alertTxt;
    /// <summary>
    /// A static set before this menu starts, so the next Start shows the update banner for six
    /// seconds and then clears it.
    /// </summary>
    public static bool showUpdateAlert;
    float alertTimer;



    /// <summary>
    /// Index 0 is unused in both arrays, so index i matches the bot names "ALY_i" and "FOE_i".
    /// alliesTf[1] is the local player.
    /// </summary>
    public static Transform[] alliesTf;
    public static Transform[] foesTf;
    /// <summary>
    /// Keyed "&lt;name&gt;_kill" and "&lt;name&gt;_death"; CreateOfflineRoom resets every entry to
    /// zero.
    /// </summary>
    public static Dictionary<string, int> offlineScore = new Dictionary<string, int>();
    public static int alliesNum = 5;
    public static int foesNum = 5;
    public static int aiSkill = 4;
    /// <summary>
    /// Holds one entry per skill level 1 to 10, read as botExp[aiSkill - 1]; for example skill 4
    /// shows exp 200.
    /// </summary>
    public static int[] botExp = {80, 120, 160, 200, 250, 310, 380, 460, 550, 650};

    public UnityEngine.UI.Text allesNumText;
    public UnityEngine.UI.Text foesNumText;
    public UnityEngine.UI.Text aiSkillText;
    public UnityEngine.UI.Text[] scoreLimitText;

    public GameObject bloodFxGo;
    public static Transform[] bloodFxTf;
    /// <summary>
    /// Index of the most recently used blood effect in the pool; ShowBlood advances it before use.
    /// </summary>
    public static int bloodNum;

    public static float lastFiredTime;
    /// <summary>
    /// Holds "&lt;name&gt;_isDead" flags and "i_j" entries, where ally index i and foe index j have
    /// an unblocked line between their head heights.
    /// </summary>
    public static Dictionary<string, bool> lineOfFire = new Dictionary<string, bool>();
    /// <summary>
    /// The point each bot should face, keyed by bot name; Vector3.zero means none of its rays hit
    /// anything.
    /// </summary>
    public static Dictionary<string, Vector3> lookPos = new Dictionary<string, Vector3>();

    public static Vector3[] lastFiredPosition = new Vector3[2];

    public Texture2D[] mapIconTextures;
    public UnityEngine.UI.RawImage[] mapIcon;

    public int demoMapNum;
    public GameObject[] demoMaps;
    public Texture2D[] lightMapTextures;

    public UnityEngine.UI.Text roomNameTxt;

    bool isBrowsing;
    public GUISkin mySkin;
    /// <summary>
    /// Raw scroll offset of the room list, changed by touch drags and clamped in OnGUI;
    /// smoothScrollPos eases toward it.
    /// </summary>
    public float scrollPos;
    float smoothScrollPos;
    /// <summary>
    /// Total vertical drag since the last touch began. OnGUI uses it to tell a tap on a room button
    /// from a scroll.
    /// </summary>
    private float swipeDist;




    void Start ()
    {
        // The menu survives level loads, so its coroutines, including the offline AI loop, keep
        // running inside the loaded map.
        DontDestroyOnLoad(gameObject);

        if (showUpdateAlert)
        {
            alertTimer = 6;
            alertTxt.text = "Please update the application";
            showUpdateAlert = false;
        }

        // Start always enters demo mode, so the CreateOfflineRoom call below shows a random demo
        // map instead of loading a level.
        Setting.isDemo = true;
        Setting.isDebug = false;
        alliesNum = 5;
        foesNum = 5;

        // Adding zero leaves the values as they are but clamps them and refreshes their labels and
        // map icons.
        SetAllesNum(0);
        SetFoesNum(0);
        SetAiSkill(0);
        SetMapNum(0);


        // The region key doubles as a first-run marker: on first launch the tutorial is kept and
        // US is stored; on later launches the tutorial object is destroyed.
        if (!PlayerPrefs.HasKey("region"))
        {
            PlayerPrefs.SetString("region", "US");
        }
        else
        {
            Destroy(tutorialObj);
        }

        ChangePlayerRegion(PlayerPrefs.GetString("region"));


        StartCoroutine(CreateOfflineRoom());


        // With no saved name the Photon name stays unset, and OnJoinedRoom later picks a Guest
        // name.
        if (!PlayerPrefs.HasKey("player_name"))
        {
            return;
        }
        nameTxt.text = PlayerPrefs.GetString("player_name");
        PhotonNetwork.playerName = nameTxt.text;
    }

    void OnLevelWasLoaded()
    {
        // The menu object persists between scenes, so its labels are refreshed after each load;
        // unlike Start, this also refreshes the score limit.
        SetAllesNum(0);
        SetFoesNum(0);
        SetAiSkill(0);
        SetScoreLimit(0);
        SetMapNum(0);
    }



	void Update ()
    {
        dt = Time.deltaTime;

        // A countdown that runs down to zero or slightly below, decremented once per frame.
        if (lastFiredTime > 0)
        {
            lastFiredTime -= dt;
        }

        // The banner stays full size while the timer is positive. Afterwards its height shrinks by
        // a share of 5·dt of the rest each frame, so it collapses smoothly.
        if (alertTimer > 0)
        {
            alertTf.localScale = Vector3.one;
            alertTimer -= dt;
        }
        else
        {
            alertTf.localScale = new Vector3(1, Mathf.Lerp(alertTf.localScale.y, 0, dt * 5), 1);
        }

        if (isBrowsing)
        {
            // Only drags move the list. Began resets the swipe distance, so each new touch starts
            // as a possible tap.
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    // Resetting here lets a quick tap after a long scroll still count as a click.
                    swipeDist = 0;
                }
                else if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
                {
                    scrollPos -= touch.deltaPosition.y;
                    swipeDist += Mathf.Abs(touch.deltaPosition.y);
                }
            }
            // Eases the drawn offset toward the target by 15·dt of the gap each frame; at 60 fps
            // that is a quarter of the gap.
            smoothScrollPos = Mathf.Lerp(smoothScrollPos, scrollPos, 15 * dt);
        }
	}

    public void ChangePlayerName()
    {
        PhotonNetwork.playerName = nameTxt.text;
        PlayerPrefs.SetString("player_name", nameTxt.text);
    }

    public void ChangePlayerRegion(string newRegion)
    {
        // Codes other than the five below still get saved and displayed, but leave Photon's region
        // choice as it was.
        print(newRegion);
        if (newRegion == "EU")
        {
            PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.eu);
            print("eu");
        }
        else if (newRegion == "US")
        {
            PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.us);
            print("us");
        }
        else if (newRegion == "ASIA")
        {
            PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.asia);
            print("as");
        }
        else if (newRegion == "JP")
        {
            PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.jp);
            print("jp");
        }
        else if (newRegion == "AU")
        {
            PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.au);
            print("au");
        }

        // Saved whatever the code, so Start restores this region on the next launch.
        PlayerPrefs.SetString("region", newRegion);
        regionTxt.text = newRegion;
    }

    public void JoinOnlineGame(string gameName)
    {
        // Equipment is read from PlayerPrefs before any check, so it is refreshed even when the
        // join is refused below; missing keys read as 0.
        Setting.equipment = new int[3] { PlayerPrefs.GetInt("equipment0"), PlayerPrefs.GetInt("equipment1"), PlayerPrefs.GetInt("equipment2") };

        // With no network the method only shows a three-second alert and leaves isInProgress
        // unchanged, so the player can retry.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            alertTimer = 3;
            alertTxt.text = "Please check your internet connection";
            return;
        }
        // Ignores repeat presses while a start is already under way.
        if (isInProgress)
        {
            return;
        }
        isInProgress = true;

        TurnOffTheBots();
        Setting.isDemo = false;

        // An empty name means quick match, which forces a score limit of 15 and a random map. A
        // given name comes from the room browser, and the room's own settings apply.
        if (gameName == null || gameName == string.Empty)
        {
            Setting.scoreLimit = 15;
            // Random.Range with integers excludes the upper bound, so with 4 icons this picks 1 to
            // 4, matching the 1-based map numbers.
            Setting.mapNum = Random.Range(1, mapIconTextures.Length + 1);

            StartCoroutine(JoinOrCreateRoom());
        }
        else
        {
            print(gameName);

            StartCoroutine(JoinRoom(gameName));
        }
    }

    public void JoinOfflineGame()
    {
        Setting.equipment = new int[3] { PlayerPrefs.GetInt("equipment0"), PlayerPrefs.GetInt("equipment1"), PlayerPrefs.GetInt("equipment2") };
        if (isInProgress)
        {
            return;
        }
        isInProgress = true;

        TurnOffTheBots();
        Setting.isDemo = false;

        StartCoroutine(CreateOfflineRoom());
    }

    void TurnOffTheBots()
    {
        // Stops the demo bots on both teams by disabling their PlayerController. The objects stay
        // in the scene until the next level replaces it.
        GameObject[] bots = GameObject.FindGameObjectsWithTag("A");
        foreach (GameObject tempBot in bots)
        {
            tempBot.GetComponent<PlayerController>().enabled = false;
        }
        bots = GameObject.FindGameObjectsWithTag("B");
        foreach (GameObject tempBot in bots)
        {
            tempBot.GetComponent<PlayerController>().enabled = false;
        }

        // Live grenades are destroyed outright so they cannot go off after the bots are stopped.
        GameObject[] grenades = GameObject.FindGameObjectsWithTag("Grenade");
        foreach (GameObject tempGrenade in grenades)
        {
            Destroy(tempGrenade);
        }
    }

    public void SwitchBattleLog()
    {
        // Any state other than "battleLog" switches to it, so the first call always opens the log.
        if (uiState != "battleLog")
        {
            uiState = "battleLog";
        }
        else
        {
            uiState = string.Empty;
        }
    }



    IEnumerator JoinOrCreateRoom()
    {
        // Frees assets left over from the demo or the previous match before fading out.
        Resources.UnloadUnusedAssets();

		Setting.isGameEnded = false;
		// The string is the Photon game version; only clients connected with the same version see
		// each other's rooms.
		PhotonNetwork.ConnectToBestCloudServer("1.2");

		PhotonNetwork.automaticallySyncScene = true;
		// fadeDir 1 starts a fade to black. isFaded is set elsewhere when the fade ends, and the
		// loop polls it once per frame.
		Setting.fadeDir = 1;
		Setting.isFaded = false;
		while (!Setting.isFaded)
		{
			yield return 0;
		}

		// The HUD is shown before the lobby is reached, so the wait below happens behind the fade.
		mainMenuGo.SetActive(false);
		hudGo.SetActive(true);
		joystickGo.SetActive(true);
		// JoinRandomRoom needs the client to be in the lobby; until then the coroutine waits one
		// frame at a time.
		while (!PhotonNetwork.insideLobby)
		{
			yield return 0;
		}

		isInProgress = true;
		// On failure Photon calls OnPhotonRandomJoinFailed, which creates a room; on success it
		// calls OnJoinedRoom.
		PhotonNetwork.JoinRandomRoom();
	}



    public void SetAllesNum(int newNum)
    {
        // The argument is a step, not a value: buttons pass +1 or -1 and startup passes 0. The
        // result stays at least 1.
        alliesNum = Mathf.Clamp(alliesNum + newNum, 1, 10000);
        allesNumText.text = alliesNum.ToString();
    }

    public void SetFoesNum(int newNum)
    {
        foesNum = Mathf.Clamp(foesNum + newNum, 1, 1000);
        foesNumText.text = foesNum.ToString();
    }

    public void SetAiSkill(int newSkill)
    {
        // Clamped to 1–10 so that the botExp lookup below stays in range.
        aiSkill = Mathf.Clamp(aiSkill + newSkill, 1, 10);
        aiSkillText.text = aiSkill.ToString();
        // Appends the experience value as rich text in a size tag scaled to 2.5% of the screen
        // width.
        aiSkillText.text += "<size=" + Screen.width * 0.025 + "> exp:" + botExp[aiSkill - 1] + "</size>";
    }

    public void SetScoreLimit(int newLimit)
    {
        // A limit of 1 steps by 4 and any other by 5, so pressing up from 1 goes 1, 5, 10, … up to
        // 50. Pressing down from 5 gives 0, which the clamp raises to 1.
        if (Setting.scoreLimit == 1)
        {
            newLimit *= 4;
        }
        else
        {
            newLimit *= 5;
        }
        // Both labels show the same value, so they always stay in step.
        Setting.scoreLimit = Mathf.Clamp(Setting.scoreLimit + newLimit, 1, 50);
        scoreLimitText[0].text = Setting.scoreLimit.ToString();
        scoreLimitText[1].text = Setting.scoreLimit.ToString();
    }

    public void SetMapNum(int newMap)
    {
        // Map numbers run from 1 to the icon count; the icon array is 0-based, hence the -1. The
        // same number is the build index passed to the level loaders.
        Setting.mapNum = Mathf.Clamp(Setting.mapNum + newMap, 1, mapIconTextures.Length);
        mapIcon[0].texture = mapIconTextures[Setting.mapNum-1];
        mapIcon[1].texture = mapIconTextures[Setting.mapNum-1];
    }

    IEnumerator CreateOfflineRoom()
    {
        // Used both for the menu demo (isDemo true) and for a real offline match. Either way it
        // fades out, prepares the scene, spawns both teams and then runs the bot perception loop.
        Resources.UnloadUnusedAssets();

        Setting.isGameEnded = false;
        Setting.fadeDir = 1;
        Setting.isFaded = false;
        while (!Setting.isFaded)
        {
            yield return 0;
        }

        // An offline match loads the chosen level, while the demo keeps the menu scene and turns
        // on one of its demo map objects.
        if (!Setting.isDemo)
        {
            mainMenuGo.SetActive(false);
            hudGo.SetActive(true);
            joystickGo.SetActive(true);
            // The level is loaded by build index, the same 1-based number shown in the map picker.
            Application.LoadLevel(Setting.mapNum);
        }
        else
        {
            // Only the chosen demo map is activated, so its baked lightmaps must be selected from
            // the shared texture list below.
            demoMapNum = Random.Range(0, demoMaps.Length);
            demoMaps[demoMapNum].SetActive(true);

            int currentMap = -1;
            int[] lightmapLength = new int[demoMaps.Length];
            // Textures are grouped in order, and a name ending in "0" starts the next map's group.
            // For example a0, a1, b0, b1, b2 gives lengths [2, 3].
            for (int i = 0; i < lightMapTextures.Length; i++)
            {
                if (lightMapTextures[i].name.EndsWith("0"))
                {
                    currentMap += 1;
                }
                lightmapLength[currentMap] += 1;
            }

            // set texture
            LightmapData[] lightmaps = new LightmapData[lightmapLength[demoMapNum]];
            // The chosen map's textures start after all earlier groups; with lengths [2, 3] and
            // demo map 1, startNum is 2 and textures 2 to 4 are used.
            int startNum = 0;
            for (int i = 0; i < demoMapNum; i++)
            {
                startNum += lightmapLength[i];
            }
            for (int i = 0; i < lightmaps.Length; i++)
            {
                lightmaps[i] = new LightmapData();
                lightmaps[i].lightmapFar = lightMapTextures[startNum + i];
            }
            // Replaces the scene's lightmaps with the chosen slice; only the far lightmap slot is
            // filled.
            LightmapSettings.lightmaps = lightmaps;
        }

        // Starts the fade back in now that the scene is ready.
        Setting.fadeDir = -1;

        // Clearing the flag re-enables the menu buttons and keeps the AI loop below running until
        // a new start sets it again.
        isInProgress = false;

        // Spawning waits one frame, so the bots are created after the level load requested above.
        yield return 0;

        // Sized count + 1 so that 1-based indices match the "ALY_i" and "FOE_i" names; index 0 is
        // never filled.
        GameObject[] allies = new GameObject[alliesNum + 1];
        GameObject[] foes = new GameObject[foesNum + 1];

        alliesTf = new Transform[alliesNum + 1];
        foesTf = new Transform[foesNum + 1];

        // player
        GameObject go = Instantiate(playerObj) as GameObject;
        // Slot 1 is the local player, spawned from the same prefab as the bots. It keeps its
        // default isMine and tag, and its score and death keys are reset like the others.
        alliesTf[1] = go.transform;
        offlineScore["ALY_1_kill"] = 0;
        offlineScore["ALY_1_death"] = 0;
        lineOfFire["ALY_1_isDead"] = false;

        // allies
        for (int i = 2; i < allies.Length; i++)
        {
            // Ally bots start at index 2 because index 1 is the player. Each gets its name, zeroed
            // score, alive flag, empty look point, tag "A" and isMine false.
            allies[i] = Instantiate(playerObj) as GameObject;
            allies[i].name = "ALY_" + i;
            offlineScore[allies[i].name + "_kill"] = 0;
            offlineScore[allies[i].name + "_death"] = 0;
            lineOfFire[allies[i].name + "_isDead"] = false;
            lookPos[allies[i].name] = Vector3.zero;
            alliesTf[i] = allies[i].transform;
            allies[i].GetComponent<PlayerController>().isMine = false;
            allies[i].tag = "A";
        }

        // foes
        for (int i = 1; i < foes.Length; i++)
        {
            // Foes fill indices 1 to foesNum, with tag "B". The SetEnemyMat message is sent to
            // each foe's components.
            foes[i] = Instantiate(playerObj) as GameObject;
            foes[i].name = "FOE_" + i;
            offlineScore[foes[i].name + "_kill"] = 0;
            offlineScore[foes[i].name + "_death"] = 0;
            lineOfFire[foes[i].name + "_isDead"] = false;
            lookPos[foes[i].name] = Vector3.zero;
            foesTf[i] = foes[i].transform;
            foes[i].GetComponent<PlayerController>().isMine = false;
            foes[i].tag = "B";
            foes[i].SendMessage("SetEnemyMat");
        }

        //call blood
        bloodFxTf = MakeObjPool(bloodFxGo, 12);

        // ai cycle
        float cycleTime = 0;
        // Waits one frame after spawning before reading each bot's NavMeshAgent from the parent of
        // its stored transform.
        yield return 0;
        float lastMaxDist = 1;
        // There is no agent for ally slot 1, the player, so only the ally AI pass below, which
        // starts at 2, reads this array.
        NavMeshAgent[] alliesAgent = new NavMeshAgent[alliesNum + 1];
        NavMeshAgent[] foesAgent = new NavMeshAgent[foesNum + 1];
        for (int i = 2; i < alliesAgent.Length; i++)
        {
            alliesAgent[i] = alliesTf[i].parent.GetComponent<NavMeshAgent>();
        }
        for (int i = 1; i < foesAgent.Length; i++)
        {
            foesAgent[i] = foesTf[i].parent.GetComponent<NavMeshAgent>();
        }
        // Runs until a start button sets isInProgress. Each pass recomputes line of fire for every
        // living pair, then the look point of every bot.
        while (!isInProgress)
        {
            dt = Time.deltaTime;

            // process at least once per 0.5 sec
            if (!Setting.isDemo)
            {
                // Estimates the time of one pass. With dt 0.02 and 5 against 5 this is 0.02·35 =
                // 0.7, which is over 0.5, so the pair term is removed, leaving 0.2. Below 0.5 the
                // loop yields after each checked pair, and below 1 after each bot. In the demo, 10
                // turns off both, so a whole pass runs in one frame.
                cycleTime = dt * (alliesNum * foesNum + alliesNum + foesNum);
                if (cycleTime > 0.5f)
                {
                    cycleTime -= dt * (alliesNum * foesNum);
                }
            }
            else
            {
                cycleTime = 10;
            }

            // initialize line of fire
            for (int i = 1; i < allies.Length; i++)
            {
                // Every pair is reset to false first, so a pair skipped because either side is
                // dead reads as no line of fire.
                for (int j = 1; j < foes.Length; j++)
                {
                    lineOfFire[i + "_" + j] = false;
                }
            }

            // line of fire
            for (int i = 1; i < allies.Length; i++)
            {
                // Dead allies are skipped entirely, and so are dead foes below.
                if (!lineOfFire["ALY_" + i + "_isDead"])
                {

                    // demo debug
                    if (Setting.isDemo && Setting.isDebug)
                    {
                        // In demo debug mode these four lines draw a green square of half-size 0.7
                        // around each living ally.
                        Camera.main.GetComponent<DemoCamera>().AddLine(alliesTf[i].position + Vector3.right * 0.7f - Vector3.forward * 0.7f * 0.5f, alliesTf[i].position + Vector3.right * 0.7f + Vector3.forward * 0.7f, new Vector3(0, 1, 0));
                        Camera.main.GetComponent<DemoCamera>().AddLine(alliesTf[i].position - Vector3.right * 0.7f + Vector3.forward * 0.7f * 0.5f, alliesTf[i].position - Vector3.right * 0.7f - Vector3.forward * 0.7f, new Vector3(0, 1, 0));
                        Camera.main.GetComponent<DemoCamera>().AddLine(alliesTf[i].position + Vector3.forward * 0.7f - Vector3.right * 0.7f * 0.5f, alliesTf[i].position + Vector3.forward * 0.7f + Vector3.right * 0.7f, new Vector3(0, 1, 0));
                        Camera.main.GetComponent<DemoCamera>().AddLine(alliesTf[i].position - Vector3.forward * 0.7f + Vector3.right * 0.7f * 0.5f, alliesTf[i].position - Vector3.forward * 0.7f - Vector3.right * 0.7f, new Vector3(0, 1, 0));
                    }

                    for (int j = 1; j < foes.Length; j++)
                    {
                        if (!lineOfFire["FOE_" + j + "_isDead"])
                        {
                            // Casts between the two heads, 1.6 units above each position, against
                            // layer 10 only. No hit means a clear line, stored under "i_j".
                            if (!Physics.Linecast(foesTf[j].position + Vector3.up * 1.6f, alliesTf[i].position + Vector3.up * 1.6f, 1 << 10))
                            {
                                lineOfFire[i + "_" + j] = true;
                                Debug.DrawLine(foesTf[j].position + Vector3.up * 1.6f, alliesTf[i].position + Vector3.up * 1.6f, Color.red);

                                //demo debug
                                if (Setting.isDemo && Setting.isDebug && i == 3)
                                {
                                    Camera.main.GetComponent<DemoCamera>().AddLine(foesTf[j].position + Vector3.up * 1.6f, alliesTf[i].position + Vector3.up * 1.6f, new Vector3(1, 0, 0));
                                }
                            }
                            else
                            {
                                Debug.DrawLine(foesTf[j].position + Vector3.up * 1.6f, alliesTf[i].position + Vector3.up * 1.6f, Color.green);

                                //demo debug
                                if (Setting.isDemo && Setting.isDebug && i == 3)
                                {
                                    Camera.main.GetComponent<DemoCamera>().AddLine(foesTf[j].position + Vector3.up * 1.6f, alliesTf[i].position + Vector3.up * 1.6f, new Vector3(1, 1, 0));

                                    //demo debug
                                    Camera.main.GetComponent<DemoCamera>().AddLine(foesTf[j].position + Vector3.right * 0.7f - Vector3.forward * 0.7f * 0.5f, foesTf[j].position + Vector3.right * 0.7f + Vector3.forward * 0.7f, new Vector3(1, 1, 0));
                                    Camera.main.GetComponent<DemoCamera>().AddLine(foesTf[j].position - Vector3.right * 0.7f + Vector3.forward * 0.7f * 0.5f, foesTf[j].position - Vector3.right * 0.7f - Vector3.forward * 0.7f, new Vector3(1, 1, 0));
                                    Camera.main.GetComponent<DemoCamera>().AddLine(foesTf[j].position + Vector3.forward * 0.7f - Vector3.right * 0.7f * 0.5f, foesTf[j].position + Vector3.forward * 0.7f + Vector3.right * 0.7f, new Vector3(1, 1, 0));
                                    Camera.main.GetComponent<DemoCamera>().AddLine(foesTf[j].position - Vector3.forward * 0.7f + Vector3.right * 0.7f * 0.5f, foesTf[j].position - Vector3.forward * 0.7f - Vector3.right * 0.7f, new Vector3(1, 1, 0));
                                }
                            }

                            // Spreads the pair checks over frames when the estimated pass time is
                            // low, as computed above.
                            if (cycleTime < 0.5f)
                            {
                                yield return 0;
                            }
                        }
                    }
                }
            }



            // ai allies
            for (int i = 2; i < allies.Length; i++)
            {
                // target look position
                float maxDist = 0;
                // Cleared first, so a bot whose rays all miss is left at Vector3.zero.
                lookPos["ALY_" + i] = Vector3.zero;
                for (int j = 0; j < 8; j++) {

                    // Casts eight horizontal rays at 45° steps. A bot moving at 1 or faster skips
                    // directions more than 160° from its heading, which among these steps is only
                    // the one directly behind it. For example, with heading 0°, j = 4 (180°) is
                    // skipped.
                    if (alliesAgent[i].velocity.magnitude < 1 ||
                        Mathf.Abs(Mathf.DeltaAngle(45 * j, alliesTf[i].parent.eulerAngles.y)) < 160)
                    {

                        Debug.DrawRay(alliesTf[i].position + Vector3.up * 1.6f, Quaternion.Euler(0, 45 * j, 0) * Vector3.forward, Color.cyan);

                        RaycastHit hit;
                        // The farthest hit on layer 10 within 1000 units becomes the look point,
                        // so the bot faces the most open direction.
                        if (Physics.Raycast(alliesTf[i].position + Vector3.up * 1.6f, Quaternion.Euler(0, 45 * j, 0) * Vector3.forward, out hit, 1000f, 1 << 10))
                        {
                            float dist = Vector3.Distance(hit.point, alliesTf[i].position);
                            if (dist > maxDist)
                            {
                                maxDist = dist;
                                lookPos["ALY_" + i] = hit.point;
                            }

                            // demo debug
                            if (Setting.isDemo && Setting.isDebug && i == 3)
                            {
                                // Shades the debug ally's rays by distance relative to its
                                // previous pass's farthest hit. With lastMaxDist 20 and dist 10,
                                // cv is 0.5 and the colour is (1, 0.5, 1).
                                float cv = Mathf.Clamp(dist / Mathf.Clamp(lastMaxDist, 0.001f, 1000f), 0f, 1f);
                                Camera.main.GetComponent<DemoCamera>().AddLine(alliesTf[i].position + Vector3.up * 1.6f, hit.point, new Vector3(1, 1 - cv, 1));
                            }
                        }
                    }
                    else
                    {
                        Debug.DrawRay(alliesTf[i].position + Vector3.up * 1.6f, Quaternion.Euler(0, 45 * j, 0) * Vector3.forward, Color.red);
                    }


                    if (Setting.isDemo && Setting.isDebug && i == 3)
                    {
                        Camera.main.GetComponent<DemoCamera>().AddLine(alliesTf[i].position, alliesTf[i].position +alliesAgent[i].velocity, new Vector3(0, 0, 0));
                    }
                } 

                // demo debug
                debugText.SetActive(Setting.isDebug);
                if (Setting.isDemo && Setting.isDebug && i == 3)
                {
                    // Stored for the next pass's ray shading; only bot 3 updates it.
                    lastMaxDist = maxDist;
                    PlayerController botScript = allies[i].GetComponent<PlayerController>();
                    // Stats shown for the debug ally 3. Accuracy values are shown as 10 minus the
                    // stored minimum, and rate as 60 divided by the fire-rate value, rounded up.
                    debugText.GetComponent<UnityEngine.UI.Text>().text =
                    "hp:" + botScript.hp + "\n" +
                    "skill:" + "8" + "\n" +
                    "weapon:" + Setting.equipmentName0[botScript.botWep] + "\n" +
                    "  damage:" + Setting.equipmentDamage0[botScript.botWep] + "\n" +
                    "  hipAccuracy:" + (10 - Setting.equipmentMinHipAccuracy0[botScript.botWep]) + "\n" +
                    "  accuracy:" + (10 - Setting.equipmentMinAccuracy0[botScript.botWep]) + "\n" +
                    "  spread:" + Setting.equipmentPerAccuracy0[botScript.botWep] + "\n" +
                    "  recoil:" + Setting.equipmentRecCam0[botScript.botWep] + "\n" +
                    "  rate:" + Mathf.CeilToInt(60f / Setting.equipmentFireRate0[botScript.botWep]) + "\n" +
                    "  magazine:" + botScript.botMag + "/" + Setting.equipmentMagSize0[botScript.botWep] + "\n";
                }

                // demo debug
                if (Setting.isDemo && Setting.isDebug)
                {
                    Camera.main.GetComponent<DemoCamera>().AddLine(alliesTf[i].position, alliesTf[i].position + 1 * (alliesTf[i].right + alliesTf[i].forward), new Vector3(0, 0, 1));
                    Camera.main.GetComponent<DemoCamera>().AddLine(alliesTf[i].position, alliesTf[i].position + 1 * (-alliesTf[i].right + alliesTf[i].forward), new Vector3(0, 0, 1));
                }

                // Spreads the look-point work over frames, one bot per frame, when the estimated
                // pass time is below 1.
                if (cycleTime < 1)
                {
                    yield return 0;
                }
            }

            // ai foes
            for (int i = 1; i < foes.Length; i++)
            {
                // target look position
                float maxDist = 0;
                // Same eight-direction scan as for the allies, without the ray shading debug,
                // starting at index 1 because every foe is a bot.
                lookPos["FOE_" + i] = Vector3.zero;
                for (int j = 0; j < 8; j++) {

                    if (foesAgent[i].velocity.magnitude < 1 ||
                        Mathf.Abs(Mathf.DeltaAngle(45 * j, foesTf[i].parent.eulerAngles.y)) < 160)
                    {

                        Debug.DrawRay(foesTf[i].position + Vector3.up * 1.6f, Quaternion.Euler(0, 45 * j, 0) * Vector3.forward, Color.cyan);

                        RaycastHit hit;
                        if (Physics.Raycast(foesTf[i].position + Vector3.up * 1.6f, Quaternion.Euler(0, 45 * j, 0) * Vector3.forward, out hit, 1000f, 1 << 10))
                        {
                            float dist = Vector3.Distance(hit.point, foesTf[i].position);
                            if (dist > maxDist)
                            {
                                maxDist = dist;
                                lookPos["FOE_" + i] = hit.point;
                            }
                        }
                    }
                    else
                    {
                        Debug.DrawRay(foesTf[i].position + Vector3.up * 1.6f, Quaternion.Euler(0, 45 * j, 0) * Vector3.forward, Color.red);
                    }
                } 

                // demo debug
                if (Setting.isDemo && Setting.isDebug)
                {
                    Camera.main.GetComponent<DemoCamera>().AddLine(foesTf[i].position, foesTf[i].position + 1 * (foesTf[i].right + foesTf[i].forward), new Vector3(0, 0, 1));
                    Camera.main.GetComponent<DemoCamera>().AddLine(foesTf[i].position, foesTf[i].position + 1 * (-foesTf[i].right + foesTf[i].forward), new Vector3(0, 0, 1));
                }

                if (cycleTime < 1)
                {
                    yield return 0;
                }
            }

            // repeat
            if (cycleTime >= 0.5f)
            {
                // A pass that did not yield in between still ends with a one-frame wait, so the
                // loop cannot hang a frame.
                yield return 0;
            }
        }

    }

    public static void ShowBlood(Vector3 pos)
    {
        // A ring buffer: the index advances first and wraps to 0 at the pool length. With the pool
        // of 12, the first call uses slot 1, and slot 0 is reached on the twelfth call. It needs
        // bloodFxTf, which CreateOfflineRoom creates.
        bloodNum += 1;
        if (bloodNum == bloodFxTf.Length)
        {
            bloodNum = 0;
        }
        bloodFxTf[bloodNum].position = pos;
        bloodFxTf[bloodNum].gameObject.SetActive(true);
    }

    Transform[] MakeObjPool(GameObject original, int length)
    {
        // Instantiates length copies of original and returns their transforms; the objects keep
        // their prefab's active state.
        Transform[] objTf = new Transform[length];
        GameObject go;
        for (int i = 0; i < length; i++)
        {
            go = Instantiate(original) as GameObject;
            objTf[i] = go.transform;
        }
        return objTf;
    }

    void OnPhotonRandomJoinFailed()
    {
        // Random join found no room, so a new one is made. Names are "display,GUID" with a
        // 10-player cap, and the browser shows only the part before the comma.
        PhotonNetwork.CreateRoom("TDM," + System.Guid.NewGuid(), new RoomOptions() { maxPlayers = 10 }, null);
    }

    void OnJoinedRoom()
    {
        print("OnJoinedRoom");
        // Players who never saved a name get "Guest" plus a number from 0 to 9998.
        if (PhotonNetwork.playerName == string.Empty || PhotonNetwork.playerName == null)
        {
            PhotonNetwork.playerName = "Guest" + Random.Range(0, 9999);
        }
        // Only the master client loads the map; with automaticallySyncScene set earlier, Photon
        // makes other clients follow its scene.
        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.LoadLevel(Setting.mapNum);
        }
        StartCoroutine(CreatePlayer());
        Setting.fadeDir = -1;

        isInProgress = false;
    }

    IEnumerator CreatePlayer()
    {
        // Waits one frame so the player is created after the level load requested above.
        yield return 0;

        PhotonNetwork.Instantiate("ALY_1", Vector3.zero, Quaternion.identity, 0);
    }

    public void CreateOnlineRoom()
    {
        // Same checks and order as JoinOnlineGame, but always creates a named room instead of
        // joining.
        Setting.equipment = new int[3] { PlayerPrefs.GetInt("equipment0"), PlayerPrefs.GetInt("equipment1"), PlayerPrefs.GetInt("equipment2") };
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            alertTimer = 3;
            alertTxt.text = "Please check your internet connection";
            return;
        }
        if (isInProgress)
        {
            return;
        }
        isInProgress = true;

        TurnOffTheBots();
        Setting.isDemo = false;

        StartCoroutine(CreateRoom());
    }

    IEnumerator CreateRoom()
    {
        Resources.UnloadUnusedAssets();

        Setting.isGameEnded = false;
		PhotonNetwork.ConnectToBestCloudServer("1.2");

		PhotonNetwork.automaticallySyncScene = true;
        Setting.fadeDir = 1;
        Setting.isFaded = false;
        while (!Setting.isFaded)
        {
            yield return 0;
        }

        mainMenuGo.SetActive(false);
        hudGo.SetActive(true);
        joystickGo.SetActive(true);
        while (!PhotonNetwork.insideLobby)
        {
            yield return 0;
        }
        isInProgress = true;

        // An empty name field falls back to "TDM". Commas are replaced because the room name is
        // later split on the first comma to get the display part.
        string roomName = roomNameTxt.text;
        if (roomName == null || roomName == string.Empty)
        {
            roomName = "TDM";
        }
        roomName = roomName.Replace(",", " ");

        // The appended GUID keeps room names unique even when several players type the same name.
        PhotonNetwork.CreateRoom(roomName + "," + System.Guid.NewGuid(), new RoomOptions() { maxPlayers = 10 }, null);
    }

    IEnumerator JoinRoom(string gameName)
    {
        Resources.UnloadUnusedAssets();

        Setting.isGameEnded = false;

        // Unlike the other online coroutines this does not connect. It waits for the lobby of the
        // connection opened by Browse, which is where room names come from.
        PhotonNetwork.automaticallySyncScene = true;
        Setting.fadeDir = 1;
        Setting.isFaded = false;
        while (!Setting.isFaded)
        {
            yield return 0;
        }

        mainMenuGo.SetActive(false);
        hudGo.SetActive(true);
        joystickGo.SetActive(true);
        while (!PhotonNetwork.insideLobby)
        {
            yield return 0;
        }

        // Success leads to OnJoinedRoom; the level comes from the master client through scene
        // sync.
        PhotonNetwork.JoinRoom(gameName);
        isInProgress = true;
    }



    public void Browse()
    {
        TurnOffTheBots();

		PhotonNetwork.ConnectToBestCloudServer("1.2");
        
        // Connecting starts here, and OnGUI draws the list only once Photon reports connected.
        isBrowsing = true;
        mainMenuGo.SetActive(false);
        // Tints the fade overlay dark grey and fades it in behind the list; the game audio is
        // muted while browsing.
        Setting.fadeTex.color = new Color(0.25f,0.25f,0.25f,0);
        Setting.fadeDir = 1;
        Setting.isFaded = false;
        AudioListener.volume = 0;
    }

    void OnGUI()
    {
        if (PhotonNetwork.connected)
        {
            if (isBrowsing)
            {
                GUI.skin = mySkin;
                GUI.skin.label.alignment = TextAnchor.MiddleCenter;
                // The region code is drawn huge, centred behind the room buttons.
                GUI.skin.label.fontSize = Screen.height / 2;
                GUI.Label(new Rect(0, 0, Screen.width, Screen.height), regionTxt.text);
                GUI.skin.button.fontSize = Screen.width / 30;
                GUI.skin.button.fixedHeight = Screen.height / 10;
                GUILayout.BeginArea(new Rect(Screen.width / 2 - Screen.width / 2 / 2, Screen.height / 20, Screen.width / 2, Screen.height - Screen.height / 10 - Screen.height / 10));
                GUILayout.Space(smoothScrollPos);
                int i = 0;
                foreach (RoomInfo game in PhotonNetwork.GetRoomList())
                {
                    // Room names are "display,GUID"; only the display part, cut to 24 characters,
                    // is shown with the player count.
                    string[] gameSplit = game.name.Split(',');
                    // A press joins only if the touch moved less than 1% of the screen height and
                    // the room is not full, so scrolling over a button does not join it.
                    if (GUILayout.Button( gameSplit[0].Substring(0, Mathf.Clamp(gameSplit[0].Length, 0 , 24) ) + " " + game.playerCount + "/" + game.maxPlayers))
                        if (swipeDist < Screen.height / 100)
                            if (game.playerCount != game.maxPlayers)
                            {
                                JoinOnlineGame(game.name);
                                print(game.name);
                                isBrowsing = false;
                            }
                    i++;
                }
                // The offset is kept between 0 and a lower bound of 0.5·h minus 0.1·h per listed
                // room; for example, with h = 1000 and 10 rooms, it is -500 to 0. All divisions
                // here are integer.
                scrollPos = Mathf.Clamp(scrollPos, -i * Screen.height / 10 - Screen.height / 5 - Screen.height / 10 + (Screen.height - Screen.height / 10 - Screen.height / 10), 0);
                if (i == 0)
                {
                    GUILayout.Button("no game available");
                }
                GUILayout.EndArea();
                // The back button ends browsing, drops the Photon connection and calls
                // BackToMenu.LoadMenu(true).
                if (GUI.Button(new Rect(Screen.width / 2 - Screen.width / 2 / 2, Screen.height - Screen.height / 10 - Screen.height / 20, Screen.width / 2, Screen.height / 10), "Back"))
                {
                    isBrowsing = false;
                    PhotonNetwork.Disconnect();
                    BackToMenu back = new BackToMenu();
                    back.LoadMenu(true);
                }
            }
        }
    }
}
