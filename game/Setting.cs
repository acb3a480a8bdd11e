using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[System.Serializable]
public class Setting : MonoBehaviour {
	/// <summary>
	/// Prefab cloned once in Start; the clone's transform is published through the static mzlFls
	/// and parented under this object.
	/// </summary>
	public GameObject mzlFlsPrefab;
	[System.NonSerialized]
	public static Transform mzlFls;
	/// <summary>
	/// Screen width, captured once in Start.
	/// </summary>
	private float w;
	/// <summary>
	/// Screen height, captured once in Start.
	/// </summary>
	private float h;
	/// <summary>
	/// Icon textures indexed by the same ids as the primary stat tables; the next two arrays do the
	/// same for the secondary and grenade tables.
	/// </summary>
	public Texture2D[] equipmentIcon0;
	public Texture2D[] equipmentIcon1;
	public Texture2D[] equipmentIcon2;

	[System.NonSerialized]
	public static bool isGameEnded;

	/// <summary>
	/// Fields ending in "P" are inspector references; Start copies each one into the static field
	/// of the same name without the suffix.
	/// </summary>
	public Text nameTxtP;
	[System.NonSerialized]
	public static Text nameTxt;
	public Text rankTxt;
	public Text remExpTxt;
	public RectTransform expBar;
	public Button btnSwitchPlusP;
	[System.NonSerialized]
	public static Button btnSwitchPlus;
	public Button btnSwitchMinusP;
	[System.NonSerialized]
	public static Button btnSwitchMinus;
	public Button btnReloadP;
	[System.NonSerialized]
	public static Button btnReload;
	public RectTransform hudBaseP;
	[System.NonSerialized]
	public static RectTransform hudBase;
	public RectTransform resultScreenP;
	[System.NonSerialized]
	public static RectTransform resultScreen;
	public Text wlLabelP;
	[System.NonSerialized]
	public static Text wlLabel;
	public Text expLabelP;
	[System.NonSerialized]
	public static Text expLabel;
	public Text teamScoreLabelP;
	[System.NonSerialized]
	public static Text teamScoreLabel;
	public Text myPlayerScoreLabelP;
	[System.NonSerialized]
	public static Text myPlayerScoreLabel;
	public Text enPlayerScoreLabelP;
	[System.NonSerialized]
	public static Text enPlayerScoreLabel;
	public Text exitButtonLabelP;
	[System.NonSerialized]
	public static Text exitButtonLabel;
	public RectTransform exitButtonP;
	[System.NonSerialized]
	public static RectTransform exitButton;
	public Button btnScoreP;
	[System.NonSerialized]
	public static Button btnScore;
	public Button btnPauseP;
	[System.NonSerialized]
	public static Button btnPause;
	public GameObject scoreBackP;
	[System.NonSerialized]
	public static GameObject scoreBack;
	public Text scoreMyTxtP;
	[System.NonSerialized]
	public static Text scoreMyTxt;
	public Text scoreEnTxtP;
	[System.NonSerialized]
	public static Text scoreEnTxt;
	public Text scoreTxtP;
	[System.NonSerialized]
	public static Text scoreTxt;
	public Button btnGreP;
	[System.NonSerialized]
	public static Button btnGre;
	public Text greTxtP;
	[System.NonSerialized]
	public static Text greTxt;

	/// <summary>
	/// Set only to true by AdsFlag; nothing in this class resets it.
	/// </summary>
	[System.NonSerialized]
	public static bool adsFlag;
	/// <summary>
	/// Set only to true by FireFlag; nothing in this class resets it.
	/// </summary>
	[System.NonSerialized]
	public static bool fireFlag;
	[System.NonSerialized]
	public static bool sprintFlag;

	public GameObject deathMessageGoP;
	[System.NonSerialized]
	public static GameObject deathMessageGo;
	public Text killNameTxtP;
	[System.NonSerialized]
	public static Text killNameTxt;
	public Text killEquipmentTxtP;
	[System.NonSerialized]
	public static Text killEquipmentTxt;
	public RectTransform killMessageRtP;
	[System.NonSerialized]
	public static RectTransform killMessageRt;
	public Text deathNameTxtP;
	[System.NonSerialized]
	public static Text deathNameTxt;
	public RectTransform killLogRtP;
	[System.NonSerialized]
	public static RectTransform killLogRt;
	public Text killLogTxtP;
	[System.NonSerialized]
	public static Text killLogTxt;
	public RectTransform crosshairRightP;
	[System.NonSerialized]
	public static RectTransform crosshairRight;
	public RectTransform crosshairLeftP;
	[System.NonSerialized]
	public static RectTransform crosshairLeft;
	public RectTransform crosshairUpP;
	[System.NonSerialized]
	public static RectTransform crosshairUp;
	public RectTransform crosshairDownP;
	[System.NonSerialized]
	public static RectTransform crosshairDown;
	public RawImage vigTexP;
	[System.NonSerialized]
	public static RawImage vigTex;
	/// <summary>
	/// Full-screen overlay whose alpha Update moves toward 0 or 1 according to fadeDir.
	/// </summary>
	public RawImage fadeTexP;
	[System.NonSerialized]
	public static RawImage fadeTex;
	/// <summary>
	/// True only while the fade overlay sits at the end point of the current fadeDir.
	/// </summary>
	[System.NonSerialized]
	public static bool isFaded;

	[System.NonSerialized]
	public static int killstreak;

	[System.NonSerialized]
	public static bool isDebug;

	/// <summary>
	/// Serialized starting value that Start counts upward from, once per experience threshold
	/// passed.
	/// </summary>
	public int rank;

	public Text sensiText;
	public Text sensiTextInGame;
	/// <summary>
	/// Stored aim setting (1 to 10) divided by 3; for example, a setting of 5 gives about 1.67.
	/// </summary>
	[System.NonSerialized]
	public static float sensitivity;
	public Text qualityText;
	public Text killsText;
	public Text kdrText;
	public Text winsText;
	public Text wlrText;
	public Text killstreakText;
	public Text currentStatusText;
	/// <summary>
	/// Selects which stat set GetPlayerStatus shows: true reads the "_online" keys, false the
	/// "_offline" keys.
	/// </summary>
	public bool currentStatus;

	public Text equipSlot;
	public RawImage equipIcon0;
	public RawImage equipIconButton0;
	public RawImage equipIcon1;
	public RawImage equipIconButton1;
	public RawImage equipIcon2;
	public RawImage equipIconButton2;
	public Text equipName;
	public Text equipName0;
	public Text equipName1;
	public Text equipName2;
	/// <summary>
	/// Currently selected id for each slot: 0 primary, 1 secondary, 2 grenade. SetEquip moves these
	/// within the bounds of the name tables.
	/// </summary>
	[System.NonSerialized]
	public static int[] equipment = new int[3];
	[System.NonSerialized]
	public static int[] equipmentRank0 = new int[]{0, 5, 10, 15, 20, 25, 30, 50, 80, 100};
	[System.NonSerialized]
	public static string[] equipmentName0 = new string[]{"AKS-74U", "M4A1", "UMP45", "Mk12 MOD", "G3A3", "AK-12", "AUG A3", "M16A2", "L96", "M1300"};
	[System.NonSerialized]
	public static float[] equipmentDamage0 = new float[]{30f, 30f, 30f, 90f, 40f, 30f, 30f, 30f, 160f, 300f};
	[System.NonSerialized]
	public static float[] equipmentMinHipAccuracy0 = new float[]{2.5f, 2f, 1f, 4f, 3f, 1.75f, 3f, 2.75f, 7f, 2f};
	[System.NonSerialized]
	public static float[] equipmentMinAccuracy0 = new float[]{0.55f, 0.4f, 0.85f, 0.1f, 0.2f, 0.4f, 0.3f, 0.2f, 0f, 2f};
	[System.NonSerialized]
	public static float[] equipmentPerAccuracy0 = new float[]{0.3f, 0.25f, 0.2f, 0f, 0.3f, 0.225f, 0.2f, 0.2f, 0f, 0f};
	[System.NonSerialized]
	public static int[] equipmentMagSize0 = new int[]{30, 30, 25, 20, 20, 30, 30, 30, 5, 8};
	[System.NonSerialized]
	public static int[] equipmentAmoSize0 = new int[]{124, 124, 104, 84, 84, 124, 124, 124, 44, 36};
	/// <summary>
	/// Seconds between shots; SetEquip shows 60 divided by this as rounds per minute, so 0.08 gives
	/// 750.
	/// </summary>
	[System.NonSerialized]
	public static float[] equipmentFireRate0 = new float[]{0.095f, 0.08f, 0.1f, 0.45f, 0.11f, 0.09f, 0.088f, 0.08f, 2f, 1f};
	[System.NonSerialized]
	public static float[] equipmentRecCam0 = new float[]{300f, 200f, 200f, 400f, 350f, 170f, 160f, 150f, 400f, 800f};
	/// <summary>
	/// Per-weapon vectors in the same index order as the other primary tables.
	/// </summary>
	[System.NonSerialized]
	public static Vector3[] equipmentRecTime0 = new Vector3[]{
		new Vector3(0.05f, 0f, 0.15f), 
		new Vector3(0.025f, 0f, 0.15f), 
		new Vector3(0.05f, 0f, 0.15f), 
		new Vector3(0.09f, 0f, 0.15f), 
		new Vector3(0.08f, 0f, 0.15f), 
		new Vector3(0.05f, 0f, 0.25f), 
		new Vector3(0.05f, 0f, 0.1f), 
		new Vector3(0.025f, 0f, 0.1f), 
		new Vector3(0.05f, 0f, 0.15f), 
		new Vector3(0.025f, 0f, 0.1f)
	};
	[System.NonSerialized]
	public static Vector3[] equipmentRecFrc0 = new Vector3[]{
		new Vector3(-0.8f, 0.05f, 0.07f), 
		new Vector3(-0.8f, 0.05f, 0.07f), 
		new Vector3(-0.8f, 0.05f, 0.07f), 
		new Vector3(-1f, 0.01f, 0.05f), 
		new Vector3(-1f, 0.05f, 0.02f), 
		new Vector3(-0.8f, 0.05f, 0.04f), 
		new Vector3(-0.8f, 0.05f, 0.01f), 
		new Vector3(-0.8f, 0.05f, 0.01f), 
		new Vector3(-0.8f, 0.05f, 0.07f), 
		new Vector3(-0.8f, 0.05f, 0.1f)
	};
	[System.NonSerialized]
	public static float[] equipmentOffsetAng0 = new float[]{-0.085f, -0.035f, -0.085f, -0.085f, -0.085f, -0.085f, -0.085f, -0.085f, -0.085f, -0.085f};
	/// <summary>
	/// Secondary tables: three entries each, parallel to equipmentName1.
	/// </summary>
	[System.NonSerialized]
	public static int[] equipmentRank1 = new int[]{0, 10, 20};
	[System.NonSerialized]
	public static string[] equipmentName1 = new string[]{"G17", "M9", "MAC-11"};
	[System.NonSerialized]
	public static float[] equipmentDamage1 = new float[]{25f, 25f, 25f};
	[System.NonSerialized]
	public static float[] equipmentMinHipAccuracy1 = new float[]{2f, 1.8f, 4f};
	[System.NonSerialized]
	public static float[] equipmentMinAccuracy1 = new float[]{2f, 1.8f, 6f};
	[System.NonSerialized]
	public static float[] equipmentPerAccuracy1 = new float[]{0f, 0f, 0.6f};
	[System.NonSerialized]
	public static int[] equipmentMagSize1 = new int[]{10, 10, 32};
	[System.NonSerialized]
	public static int[] equipmentAmoSize1 = new int[]{44, 44, 33};
	[System.NonSerialized]
	public static float[] equipmentFireRate1 = new float[]{0.3f, 0.3f, 0.05f};
	[System.NonSerialized]
	public static float[] equipmentRecCam1 = new float[]{300f, 300f, 300f};
	[System.NonSerialized]
	public static Vector3[] equipmentRecTime1 = new Vector3[]{
		new Vector3(0.06f, 0f, 0.2f), 
		new Vector3(0.06f, 0f, 0.2f), 
		new Vector3(0.03f, 0f, 0.2f)
	};
	[System.NonSerialized]
	public static Vector3[] equipmentRecFrc1 = new Vector3[]{
		new Vector3(-1.25f, 0.03f, 0.03f), 
		new Vector3(-1.25f, 0.03f, 0.03f), 
		new Vector3(-1.25f, 0.05f, 0.1f)
	};
	[System.NonSerialized]
	public static float[] equipmentOffsetAng1 = new float[]{-0.075f, -0.075f, -0.075f};
	/// <summary>
	/// Grenade tables: two entries each, parallel to equipmentName2.
	/// </summary>
	[System.NonSerialized]
	public static int[] equipmentRank2 = new int[]{0, 10};
	[System.NonSerialized]
	public static string[] equipmentName2 = new string[]{"Frag", "Frag mini"};
	[System.NonSerialized]
	public static float[] equipmentDamage2 = new float[]{130f, 90f};
	[System.NonSerialized]
	public static int[] equipmentMagSize2 = new int[]{1, 3};
	public RectTransform equipAccuracy;
	public Text equipAccuracyText;
	public Text equipDamage;
	public Text equipRpm;
	public Text equipMagazine;
	public GameObject plot;
	/// <summary>
	/// Pool of 33 marker objects created on the first SetEquip call. It is large enough for the
	/// biggest magazine in the tables (32 rounds).
	/// </summary>
	private GameObject[] plots;
	/// <summary>
	/// Seconds until the last marker of the current plot appears. While it is positive, slot
	/// changes are ignored and the slot buttons are disabled.
	/// </summary>
	private float plottingTimer;

	[System.NonSerialized]
	public static float dt;
	public Button primaryBtn;
	public Button secondaryBtn;
	public Button grenadeBtn;
	public Text hpTxtP;
	[System.NonSerialized]
	public static Text hpTxt;
	public RectTransform hpBarP;
	[System.NonSerialized]
	public static RectTransform hpBar;
	public Text amoTxtP;
	[System.NonSerialized]
	public static Text amoTxt;
	public RectTransform amoBarP;
	[System.NonSerialized]
	public static RectTransform amoBar;
	[System.NonSerialized]
	public static int scoreLimit = 15;

	[System.NonSerialized]
	public static float actualRadius;

	/// <summary>
	/// +1 fades the overlay in to opaque, -1 fades it out to transparent.
	/// </summary>
	[System.NonSerialized]
	public static float fadeDir = -1;
	[System.NonSerialized]
	public static float showKillMessageTime;
	[System.NonSerialized]
	public static float showKillLogTime = 999999;

	public GameObject scopeViewP;
	[System.NonSerialized]
	public static GameObject scopeView;
	/// <summary>
	/// While true, ShowKillLog does nothing.
	/// </summary>
	[System.NonSerialized]
	public static bool isDemo = true;
	[System.NonSerialized]
	public static int mapNum = 1;
	public GameObject mainMenuUiGo;
	public GameObject buttonPositionSettingUiGo;
	public Text timeScaleTxt;

	public virtual void AdsFlag() {
		adsFlag = true;
	}

	public virtual void FireFlag() {
		fireFlag = true;
	}

	public virtual void SprintFlag(bool onOff) {
		sprintFlag = onOff;
	}

	public virtual void Start() {
		// Clears any speed-up or slow-down left over from SetTimeScale.
		Time.timeScale = 1;
		plottingTimer = 0;

		// The sensitivity key marks first-run setup. If it is missing, every stat counter is reset
		// together.
		if (!PlayerPrefs.HasKey("aimSensitivity")) {
			PlayerPrefs.SetInt("aimSensitivity", 5);
			PlayerPrefs.SetInt("quality", 2);
			PlayerPrefs.SetInt("kills_online", 0);
			PlayerPrefs.SetInt("kills_offline", 0);
			PlayerPrefs.SetInt("deaths_online", 0);
			PlayerPrefs.SetInt("deaths_offline", 0);
			PlayerPrefs.SetInt("wins_online", 0);
			PlayerPrefs.SetInt("wins_offline", 0);
			PlayerPrefs.SetInt("loses_online", 0);
			PlayerPrefs.SetInt("loses_offline", 0);
			PlayerPrefs.SetInt("highestKillstreak_offline", 0);
			PlayerPrefs.SetInt("highestKillstreak_online", 0);
			PlayerPrefs.SetInt("experience", 0);
		}
		print (PlayerPrefs.GetInt("experience"));

		int i = 0;
		// Counts the thresholds 100*i*(i+1)/2 (0, 100, 300, 600, ...) that experience has reached.
		// For example, 250 experience passes 0 and 100, giving rank 2 from a starting value of 0.
		for (i = 0; 100 * i * (i + 1) / 2 <= PlayerPrefs.GetInt("experience"); i++) {
			rank++;
		}
		// Span of the current rank's band; this works out to 100*rank. For 250 experience at rank
		// 2, that is 300-100 = 200.
		int maxExp = 100 * rank * (rank + 1) / 2 - 100 * (rank - 1) * rank / 2;
		// Experience earned inside the current band: 200 - (300 - 250) = 150, shown as "EXP
		// 150/200".
		int remExp = maxExp - (100 * rank * (rank + 1) / 2 - PlayerPrefs.GetInt("experience"));
		// At 12000 (the threshold for rank 16), the curve becomes flat: one rank per 1500. For
		// example, 15500 gives rank 18 with 500/1500.
		if (PlayerPrefs.GetInt("experience") >= 12000) {
			rank = 16;
			rank += (PlayerPrefs.GetInt("experience") - 12000) / 1500;
			maxExp = 1500;
			remExp = (PlayerPrefs.GetInt("experience") - 12000) % 1500;
		}
		rankTxt.text = rank.ToString();
		remExpTxt.text = "EXP " + remExp + "/" + maxExp;

		float currentExp = remExp;
		float perExp = currentExp / maxExp;
		Vector3 exp = expBar.localScale;
		// Only the x scale changes, so the bar fills left to right in proportion to band progress.
		expBar.localScale = new Vector3(perExp, exp.y, exp.z);
		
		Debug.Log("rank = " + rank);

		// A delta of 0 re-applies the stored sensitivity and quality without changing them.
		SetAimSensitivity(0);
		SetQuality(0);
		GetPlayerStatus(false);

		// Missing keys come back as 0, so a fresh install starts with the first item in each slot.
		equipment = new int[]{PlayerPrefs.GetInt("equipment0"), PlayerPrefs.GetInt("equipment1"), PlayerPrefs.GetInt("equipment2")};
		// SetEquip acts on whichever slot equipSlot shows. Running it for each slot sets up every
		// slot's icon button, and the screen ends on PRIMARY. The -9 sentinel bypasses the
		// plotting lock.
		equipSlot.text = "GRENADE";
		SetEquip(-9);
		equipSlot.text = "SECONDARY";
		SetEquip(-9);
		equipSlot.text = "PRIMARY";
		SetEquip(-9);
		mzlFls = ((GameObject)Instantiate(mzlFlsPrefab)).transform;
		mzlFls.parent = transform;
		w = Screen.width;
		h = Screen.height;
		hpTxt = hpTxtP;
		amoTxt = amoTxtP;
		nameTxt = nameTxtP;
		amoBar = amoBarP;
		hpBar = hpBarP;
		btnSwitchPlus = btnSwitchPlusP;
		btnSwitchMinus = btnSwitchMinusP;
		btnReload = btnReloadP;
		hudBase = hudBaseP;
		resultScreen = resultScreenP;
		wlLabel = wlLabelP;
		expLabel = expLabelP;
		teamScoreLabel = teamScoreLabelP;
		myPlayerScoreLabel = myPlayerScoreLabelP;
		enPlayerScoreLabel = enPlayerScoreLabelP;
		exitButtonLabel = exitButtonLabelP;
		exitButton = exitButtonP;
		scoreBack = scoreBackP;
		btnScore = btnScoreP;
		btnPause = btnPauseP;
		scoreMyTxt = scoreMyTxtP;
		scoreEnTxt = scoreEnTxtP;
		scoreTxt = scoreTxtP;
		btnGre = btnGreP;
		greTxt = greTxtP;
		deathMessageGo = deathMessageGoP;
		killNameTxt = killNameTxtP;
		killEquipmentTxt = killEquipmentTxtP;
		killMessageRt = killMessageRtP;
		deathNameTxt = deathNameTxtP;
		killLogRt = killLogRtP;
		killLogTxt = killLogTxtP;
		crosshairRight = crosshairRightP;
		crosshairLeft = crosshairLeftP;
		crosshairUp = crosshairUpP;
		crosshairDown = crosshairDownP;
		vigTex = vigTexP;
		fadeTex = fadeTexP;
		scopeView = scopeViewP;
	}

	public virtual void SetAimSensitivity(int newVal) {
		// The argument is a step (for example +1 or -1) added to the stored value, which is then
		// clamped to 1..10.
		newVal = Mathf.Clamp(PlayerPrefs.GetInt("aimSensitivity") + newVal, 1, 10);
		PlayerPrefs.SetInt("aimSensitivity", Mathf.Clamp(newVal, 1, 10));
		sensitivity = (float)PlayerPrefs.GetInt("aimSensitivity") / 3;
		sensiText.text = newVal.ToString();
		sensiTextInGame.text = newVal.ToString();
	}

	public virtual void SetQuality(int newVal) {
		// The argument is a step, and the stored value stays within 1..3. Setting n maps to
		// quality level index n-1.
		newVal = Mathf.Clamp(PlayerPrefs.GetInt("quality") + newVal, 1, 3);
		PlayerPrefs.SetInt("quality", Mathf.Clamp(newVal, 1, 3));
		if (newVal == 1) {
			qualityText.text = "low";
			QualitySettings.SetQualityLevel(0);
		} else if (newVal == 2) {
			qualityText.text = "medium";
			QualitySettings.SetQualityLevel(1);
		} else if (newVal == 3) {
			qualityText.text = "high";
			QualitySettings.SetQualityLevel(2);
		}
	}

	public virtual void GetPlayerStatus(bool swap) {
		// Passing true flips between the online and offline stats before showing them; false just
		// refreshes the current view.
		if (swap) currentStatus = !currentStatus;
		string statusStr = "offline";
		if (currentStatus) statusStr = "online";
		float kills = PlayerPrefs.GetInt("kills_" + statusStr);
		killsText.text = kills.ToString();
		// Deaths are floored at 1 to avoid division by zero. The ratio is rounded up to two
		// decimals: 7 kills and 3 deaths gives 2.333, which becomes 234 and then 2.34.
		kdrText.text = (Mathf.CeilToInt(kills / Mathf.Clamp(PlayerPrefs.GetInt("deaths_" + statusStr), 1, float.PositiveInfinity) * 100) * 0.01f).ToString();
		float wins = PlayerPrefs.GetInt("wins_" + statusStr);
		winsText.text = wins.ToString();
		wlrText.text = (Mathf.CeilToInt(wins / Mathf.Clamp(PlayerPrefs.GetInt("loses_" + statusStr), 1, float.PositiveInfinity) * 100) * 0.01f).ToString();
		killstreakText.text = PlayerPrefs.GetInt("highestKillstreak_" + statusStr).ToString();
		if (currentStatus) currentStatusText.text = "[ONLINE] OFFLINE";
		else currentStatusText.text = "ONLINE [OFFLINE]";
	}

	public virtual void SetSlot(string newSlot) {
		// Slot changes are ignored while a spread plot is still animating.
		if (plottingTimer > 0) return;
		equipSlot.text = newSlot;
	}

	public virtual void SetEquip(int newEquip) {
		// The argument is a step applied to the current slot's id. -9 means "show the current
		// item" and is the only value accepted while the plot is still animating.
		if (plottingTimer > 0 && newEquip != -9) return;
		if (newEquip == -9) newEquip = 0;
		int i = 0;
		if (plots == null) {
			plots = new GameObject[33];
			for (i = 0; i < plots.Length; i++) plots[i] = (GameObject)Instantiate(plot);
		}
		// Stops every coroutine on this component and hides every marker, so activations still
		// pending from an earlier plot cannot show stale markers.
		StopAllCoroutines();
		for (i = 0; i < plots.Length; i++) plots[i].SetActive(false);
		float randomValue = 0;
		float recoilCam = 0;

		RawImage plotRaw = null;
		RectTransform plotRect = null;

		if (equipSlot.text == "PRIMARY") {
			// Clamping keeps the id inside the table, so stepping past either end stays on the
			// first or last item.
			equipment[0] = Mathf.Clamp(equipment[0] + newEquip, 0, equipmentName0.Length - 1);
			equipIcon0.texture = equipmentIcon0[equipment[0]];
			equipIcon0.gameObject.SetActive(true);
			equipIcon1.gameObject.SetActive(false);
			equipIcon2.gameObject.SetActive(false);
			// A locked item still shows its stats, but its name is replaced by a red "Unlock At
			// Rank N" message sized to the screen height.
			if (rank >= equipmentRank0[equipment[0]]) equipName.text = equipName0.text = equipmentName0[equipment[0]];
			else equipName.text = equipName0.text = "<size=" + (Screen.height / 28) + "><color=#ff0000>Unlock At Rank " + equipmentRank0[equipment[0]] + "</color></size>";
			equipDamage.text = equipmentDamage0[equipment[0]].ToString();
			equipRpm.text = Mathf.RoundToInt(60f / equipmentFireRate0[equipment[0]]).ToString();
			equipMagazine.text = equipmentMagSize0[equipment[0]] + " + 1";
			// Sums the base spread and the spread growth after 15 shots, then scales. For AKS-74U:
			// 0.55 + 0.3*0.3*15 = 1.9, and (10 - 1.9)*10 gives a score of 81.
			equipAccuracyText.text = "SCORE : " + Mathf.RoundToInt((10 - (equipmentMinAccuracy0[equipment[0]] + equipmentPerAccuracy0[equipment[0]] * 0.3f * 15)) * 10);
			// Plots one marker per round in the magazine, approximating the pattern of a full-auto
			// burst.
			for (i = 0; i < equipmentMagSize0[equipment[0]]; i++) {
				plotRaw = plots[i].GetComponent<RawImage>();
				Color plotColor = plotRaw.color;
				// Red rises from near 0 to 1 over the first half of the magazine.
				plotColor.r = Mathf.Clamp(2f * ((i + 1f) / equipmentMagSize0[equipment[0]]), 0, 1);
				// Green stays at 1 until halfway through the magazine, then falls to 0 on the last
				// round. For a magazine of 30, marker 15 is yellow and marker 30 is red.
				plotColor.g = 1f - 4f * Mathf.Clamp(((i + 1f) - equipmentMagSize0[equipment[0]] * 0.5f) / equipmentMagSize0[equipment[0]] * 0.5f, 0, 1);
				plotRaw.color = plotColor;
				plotRect = plots[i].GetComponent<RectTransform>();
				plotRect.SetParent(equipAccuracy);
				plotRect.localScale = Vector3.one;
				// Spread radius grows linearly with the shot index and is then scaled to UI units.
				randomValue = equipmentMinAccuracy0[equipment[0]] + equipmentPerAccuracy0[equipment[0]] * 0.3f * i;
				randomValue *= 28.145493f;
				// From the second shot on, the climb increment is divided by the current climb (at
				// least 1), so each step adds less than the last. For AKS-74U: 0 + 0.015/1*300 =
				// 4.5, then minus 0.095*15 gives 3.075.
				if (i != 0) recoilCam += 0.015f / Mathf.Clamp(recoilCam, 1f, 20f) * equipmentRecCam0[equipment[0]];
				if (i != 0) recoilCam = Mathf.Clamp(recoilCam - equipmentFireRate0[equipment[0]] * 15, 0, 20f);
				// A climb of 20 (the clamp ceiling) places a marker 274.7 units above the centre,
				// plus random scatter within the spread radius.
				plotRect.anchoredPosition = new Vector3(Random.Range(-randomValue, randomValue), (recoilCam * 274.7f / 20) + Random.Range(-randomValue, randomValue), Random.Range(-randomValue, randomValue));
				// Markers appear one after another, 0.03 s apart.
				StartCoroutine(ToActive(plots[i], 0.03f * i));
			}
			// Only unlocked selections are saved, so a locked item is shown but never stored as
			// the loadout.
			if (rank >= equipmentRank0[equipment[0]]) PlayerPrefs.SetInt("equipment0", equipment[0]);
			equipIconButton0.texture = equipmentIcon0[equipment[0]];
		} else if (equipSlot.text == "SECONDARY") {
			equipment[1] = Mathf.Clamp(equipment[1] + newEquip, 0, equipmentName1.Length - 1);
			equipIcon0.gameObject.SetActive(false);
			equipIcon1.gameObject.SetActive(true);
			equipIcon1.texture = equipmentIcon1[equipment[1]];
			equipIcon2.gameObject.SetActive(false);
			if (rank >= equipmentRank1[equipment[1]]) equipName.text = equipName1.text = equipmentName1[equipment[1]];
			else equipName.text = equipName1.text = "<size=" + (Screen.height / 28) + "><color=#ff0000>Unlock At Rank " + equipmentRank1[equipment[1]] + "</color></size>";
			equipDamage.text = equipmentDamage1[equipment[1]].ToString();
			equipRpm.text = Mathf.RoundToInt(60f / equipmentFireRate1[equipment[1]]).ToString();
			equipMagazine.text = equipmentMagSize1[equipment[1]] + " + 1";
			equipAccuracyText.text = "SCORE : " + Mathf.RoundToInt((10 - (equipmentMinAccuracy1[equipment[1]] + equipmentPerAccuracy1[equipment[1]] * 0.3f * 15)) * 10);
			for (i = 0; i < equipmentMagSize1[equipment[1]]; i++) {
				plotRaw = plots[i].GetComponent<RawImage>();
				Color plotColor = plotRaw.color;
				plotColor.r = Mathf.Clamp(2 * ((i + 1f) / equipmentMagSize1[equipment[1]]), 0, 1);
				plotColor.g = 1f - 4f * Mathf.Clamp(((i + 1f) - equipmentMagSize1[equipment[1]] * 0.5f) / equipmentMagSize1[equipment[1]] * 0.5f, 0, 1);
				plotRaw.color = plotColor;
				plotRect = plots[i].GetComponent<RectTransform>();
				plotRect.SetParent(equipAccuracy);
				plotRect.localScale = Vector3.one;
				randomValue = equipmentMinAccuracy1[equipment[1]] + equipmentPerAccuracy1[equipment[1]] * 0.3f * i;
				randomValue *= 28.145493f;
				// Multiplying by Mathf.Clamp(i, 0, 1) gives zero climb on the first shot, the same
				// rule the primary branch applies with i != 0. Recovery here uses a factor of 50
				// instead of 15.
				recoilCam += 0.015f / Mathf.Clamp(recoilCam, 1f, 20f) * equipmentRecCam1[equipment[1]] * Mathf.Clamp(i, 0, 1);
				if (i != 0) recoilCam = Mathf.Clamp(recoilCam - equipmentFireRate1[equipment[1]] * 50, 0, 20);
				plotRect.anchoredPosition = new Vector3(Random.Range(-randomValue, randomValue), (recoilCam * 274.7f / 20) + Random.Range(-randomValue, randomValue), Random.Range(-randomValue, randomValue));
				StartCoroutine(ToActive(plots[i], 0.03f * i));
			}
			if (rank >= equipmentRank1[equipment[1]]) PlayerPrefs.SetInt("equipment1", equipment[1]);
			equipIconButton1.texture = equipmentIcon1[equipment[1]];
		} else if (equipSlot.text == "GRENADE") {
			// Grenades draw no markers. Leaving i at 0 makes plottingTimer 0, so the slot is not
			// locked.
			i = 0;
			equipment[2] = Mathf.Clamp(equipment[2] + newEquip, 0, equipmentName2.Length - 1);
			equipIcon0.gameObject.SetActive(false);
			equipIcon1.gameObject.SetActive(false);
			equipIcon2.gameObject.SetActive(true);
			equipIcon2.texture = equipmentIcon2[equipment[2]];
			if (rank >= equipmentRank2[equipment[2]]) equipName.text = equipName2.text = equipmentName2[equipment[2]];
			else equipName.text = equipName2.text = "<size=" + (Screen.height / 28) + "><color=#ff0000>Unlock At Rank " + equipmentRank2[equipment[2]] + "</color></size>";
			equipDamage.text = equipmentDamage2[equipment[2]].ToString();
			equipRpm.text = "- - -";
			equipMagazine.text = equipmentMagSize2[equipment[2]].ToString();
			equipAccuracyText.text = "- - -";
			if (rank >= equipmentRank2[equipment[2]]) PlayerPrefs.SetInt("equipment2", equipment[2]);
			equipIconButton2.texture = equipmentIcon2[equipment[2]];
		}
		// After a plotting loop, i equals the magazine size, so the lock lasts until the last
		// marker's delay has passed.
		plottingTimer = 0.03f * i;
	}

	/// <summary>
	/// Shows one marker after its delay; StopAllCoroutines in SetEquip cancels markers that have
	/// not yet appeared.
	/// </summary>
	public virtual IEnumerator ToActive(GameObject obj, float time) {
		yield return new WaitForSeconds(time);
		obj.SetActive(true);
	}

	public virtual void Update() {
		dt = Time.deltaTime;
		plottingTimer -= dt;
		// Keeps the slot buttons disabled until the current plot finishes.
		if (plottingTimer > 0) {
			primaryBtn.enabled = secondaryBtn.enabled = grenadeBtn.enabled = false;
		} else {
			primaryBtn.enabled = secondaryBtn.enabled = grenadeBtn.enabled = true;
		}
		// While the countdown is positive, the panel's height eases toward full size at rate
		// dt*15; otherwise it eases back toward zero.
		if (showKillMessageTime > 0) {
			showKillMessageTime -= dt;
			Vector3 scale = killMessageRt.localScale;
			killMessageRt.localScale = new Vector3(scale.x, Mathf.Lerp(scale.y, 1, dt * 15), scale.z);
		} else {
			Vector3 scale = killMessageRt.localScale;
			killMessageRt.localScale = new Vector3(scale.x, Mathf.Lerp(scale.y, 0, dt * 15), scale.z);
		}

		if (showKillLogTime > 0) {
			showKillLogTime -= dt;
			Vector3 scale = killLogRt.localScale;
			killLogRt.localScale = new Vector3(scale.x, Mathf.Lerp(scale.y, 1, dt * 15), scale.z);
		} else {
			Vector3 scale = killLogRt.localScale;
			killLogRt.localScale = new Vector3(scale.x, Mathf.Lerp(scale.y, 0, dt * 15), scale.z);
		}

		// red border
		if (vigTex.color.a > 0.2f) {
			Color vigColor = vigTex.color;
			vigColor.a -= dt;
			vigTex.color = vigColor;
			// The border fades at 1 alpha per second but never drops below 0.2. Alpha values
			// already at or below 0.2 are left alone.
			if (vigTex.color.a < 0.2f) {
				vigColor = vigTex.color;
				vigColor.a = 0.2f;
				vigTex.color = vigColor;
			}
		}

		// fade in, out
		if (fadeTex.color.a == 1 && fadeDir == 1) isFaded = true;
		else {
			isFaded = false;
			if (fadeTex.color.a == 0 && fadeDir == -1) isFaded = true;
			else {
				isFaded = false;
				Color fadeColor = fadeTex.color;
				// The clamp makes alpha land exactly on 0 or 1, which the exact equality tests
				// above rely on to set isFaded.
				fadeColor.a = Mathf.Clamp(fadeColor.a + dt * fadeDir, 0, 1);
				fadeTex.color = fadeColor;
			}
		}
	}

	public static void UpdateHpText(int hp) {
		string str = null;
		if (hp < 0) hp = 0;
		// Values are padded to three digits with dimmed zeros, so 45 shows as a faint "0" followed
		// by 45. Anything from 100 upward shows "+100".
		if (hp == 0) str = "+<color=#ffffff30>000</color>";
		else if (hp < 10) str = "+<color=#ffffff30>00</color>" + hp;
		else if (hp < 100) str = "+<color=#ffffff30>0</color>" + hp;
		else str = "+100";
		hpTxt.text = str;
		// A full 100 HP maps to a 380-unit bar; 45 HP gives 171.
		float barWidth = (hp / 100f) * 380;
		Vector2 size = hpBar.sizeDelta;
		hpBar.sizeDelta = new Vector2(barWidth, size.y);
	}

	public static void UpdateAmoText(int mag, float magCap, int amo) {
		string magText = null;
		string amoText = null;
		if (mag == 0) magText = "<color=#ffffff30>000</color>";
		else if (mag < 10) magText = "<color=#ffffff30>00</color>" + mag;
		else if (mag < 100) magText = "<color=#ffffff30>0</color>" + mag;
		else magText = "" + mag;
		if (amo == 0) amoText = "<color=#ffffff30>000</color>";
		else if (amo < 10) amoText = "<color=#ffffff30>00</color>" + amo;
		else if (amo < 100) amoText = "<color=#ffffff30>0</color>" + amo;
		else amoText = "" + amo;
		amoTxt.text = magText + "/" + amoText;
		// magCap is a float, so this is not integer division: 12 of 30 gives a 152-unit bar.
		float barWidth = mag / magCap * 380;
		Vector2 size = amoBar.sizeDelta;
		amoBar.sizeDelta = new Vector2(barWidth, size.y);
	}

	public static void UpdateEquipmentNameText(string name) {
		nameTxt.text = name;
	}

	public static void UpdateGrenadeTxt(int qty) {
		// A single dimmed zero is placed in front of the count, so 3 shows as "03". Zero shows as
		// two dimmed zeros.
		if (qty != 0) greTxt.text = "<color=#ffffff30>0</color>" + qty;
		else greTxt.text = "<color=#ffffff30>00</color>";
	}

	public static void UpdateCrosshairSize(float radius) {
		// A negative radius hides the four arms but keeps using its absolute value, so the spread
		// keeps animating while the arms are hidden.
		if (radius < 0) {
			radius *= -1;
			crosshairRight.gameObject.active = crosshairLeft.gameObject.active = crosshairUp.gameObject.active = crosshairDown.gameObject.active = false;
		} else crosshairRight.gameObject.active = crosshairLeft.gameObject.active = crosshairUp.gameObject.active = crosshairDown.gameObject.active = true;
		radius *= 30;
		// Eases toward the target radius times 30 (for example, 2 gives 60), using the dt that
		// Update stored last frame.
		actualRadius = Mathf.Lerp(actualRadius, radius, dt * 10);
		crosshairRight.localPosition = new Vector3(actualRadius, 0, 0);
		crosshairLeft.localPosition = new Vector3(-actualRadius, 0, 0);
		crosshairUp.localPosition = new Vector3(0, actualRadius, 0);
		crosshairDown.localPosition = new Vector3(0, -actualRadius, 0);
	}

	public static void ShowDeathMessage(string killerName, string killEquipment) {
		deathMessageGo.SetActive(true);
		killNameTxt.text = killerName;
		killEquipmentTxt.text = "killed you with their [<color=#ff4500>" + killEquipment + "</color>]";
	}

	public static void HideDeathMessage() {
		deathMessageGo.SetActive(false);
	}

	public static void ShowKillMessage(string deathName, string killerEquipment) {
		deathNameTxt.text = "[" + killerEquipment + "]<color=#ff4500>" + deathName + "</color>";
		// Update keeps the kill message open for 3 seconds, then collapses it.
		showKillMessageTime = 3;
	}

	public static void ShowKillLog(string killerName, string killerEquipment, string deathName, bool isOurKill) {
		// In demo mode, kill-log lines are dropped and showKillLogTime is left as it was.
		if (isDemo) return;
		// The killer is blue when the kill belongs to the local side and orange-red otherwise; the
		// victim gets the opposite colour.
		if (isOurKill) killLogTxt.text = "<color=#00bfff>" + killerName + "</color>[" + killerEquipment + "]<color=#ff4500>" + deathName + "</color>";
		else killLogTxt.text = "<color=#ff4500>" + killerName + "</color>[" + killerEquipment + "]<color=#00bfff>" + deathName + "</color>";
		showKillLogTime = 4;
	}

	public static void ShowJoinAndDisconnectLog(string playerName, bool isOurTeam, bool isJoined) {
		print(playerName);
		// The first else belongs to the inner isOurTeam test and the second to isJoined, so leaves
		// use uncoloured text. This log is not gated by isDemo.
		if (isJoined) if (isOurTeam) killLogTxt.text = "<color=#00bfff>" + playerName + "</color> has joined to your team";
		else killLogTxt.text = "<color=#ff4500>" + playerName + "</color> has joined to enemy team";
		else killLogTxt.text = playerName + " has left the game";
		showKillLogTime = 4;
	}

	public static void ScopeView(bool newIsSniping) {
		scopeView.SetActive(newIsSniping);
	}

	public virtual void ButtonPositionSetting(bool onOff) {
		// Each call with true spawns a new copy of the button-position UI. false only reactivates
		// the main menu and does not touch any spawned copy.
		if (onOff) {
			mainMenuUiGo.SetActive(false);
			Instantiate(buttonPositionSettingUiGo);
		} else mainMenuUiGo.SetActive(true);
		
	}

	public virtual void DebugMode() {
		isDebug = !isDebug;
	}

	public virtual void SetTimeScale(float scaleOfs) {
		// The step is added to the current speed, which is kept between 0.5x and 5x.
		Time.timeScale = Mathf.Clamp(Time.timeScale + scaleOfs, 0.5f, 5);
		timeScaleTxt.text = Time.timeScale.ToString();
	}
}
