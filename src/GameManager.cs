/*
 * Runs the game's menu and session flow as one persistent singleton: it loads saved score,
 * diamonds, skin and name, publishes them to Photon, translates the labels, and swaps UI panels
 * through ChangeTo, which remembers only the last panel it showed. Matchmaking follows a chain of
 * calls: BTPlay sets isConnecting and connects, OnConnectedToMaster then joins a random room, a
 * failed join creates a room instead, and OnJoinedRoom assigns a spawn slot and loads the Game
 * scene. A disconnect returns to the menu and loads AfterGame. The class also runs a gallery of
 * saved PNG files, a skin shop paid in diamonds, and two-language switching. In the Game scene it
 * passes drawing-tool buttons on to the local player's draw component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Survives scene loads through DontDestroyOnLoad. The first instance to reach Start becomes the
/// singleton, and any later copy destroys itself.
/// </summary>
public class GameManager : Photon.PunBehaviour {
    /// <summary>
    /// Set by the first instance's Start. UpdateLanguage reaches the Theme label through it.
    /// </summary>
    public static GameManager singleton;

    /// <summary>
    /// Sent as the version string to PhotonNetwork.ConnectUsingSettings in both BTLobby and BTPlay.
    /// </summary>
    public string Version;

    /// <summary>
    /// Awake runs before any Start, so these Photon settings are in place before a connection can
    /// be requested.
    /// </summary>
    private void Awake() {
        PhotonNetwork.logLevel = PhotonLogLevel.ErrorsOnly;
        PhotonNetwork.autoJoinLobby = false;
        // With scene sync off, each client loads the Game scene itself in OnJoinedRoom instead of
        // following the master client.
        PhotonNetwork.automaticallySyncScene = false;
        PhotonNetwork.unreliableCommandsLimit = 10;
        PhotonNetwork.BackgroundTimeout = 7f;
        Application.targetFrameRate = 25;
        // Holds incoming Photon messages in the queue until something sets this back to true.
        PhotonNetwork.isMessageQueueRunning = false;
    }

    /// <summary>
    /// Only the first instance initialises anything. A copy that arrives with a later scene is
    /// destroyed, so its serialized UI references are never used.
    /// </summary>
    private void Start() {
        if (singleton == null) {
            singleton = this;
            // Comes before every ZPlayerPrefs read and write in Start, and the later reads in the
            // shop and gallery depend on it having run.
            ZPlayerPrefs.Initialize("PREFS_PASSWORD", "PREFS_SALT");
            int score = ZPlayerPrefs.GetInt("score");
            scoreText.text = score.ToString();
            // Publishing the score as a custom property makes it readable by every other client in
            // the room.
            Hashtable scoreProps = new Hashtable { { "score", score } };
            PhotonNetwork.player.SetCustomProperties(scoreProps);
            // Both diamond labels show the same saved count, and BuySkin updates both of them
            // after a purchase.
            DiamondsTextM.text = ZPlayerPrefs.GetInt("diamond").ToString();
            DiamondsText.text = ZPlayerPrefs.GetInt("diamond").ToString();
            // Keeps this object and all its panel references alive through the loads of Game and
            // AfterGame.
            DontDestroyOnLoad(gameObject);
            // Seeding currentPanel lets the first ChangeTo hide the menu panel.
            currentPanel = MenuPanel;
            skinIndex = ZPlayerPrefs.GetInt("skinIndex");
            // The saved index goes straight into skinList, so it has to be within the array's
            // bounds.
            playerMenu.GetComponent<SkinnedMeshRenderer>().material.mainTexture = skinList[skinIndex];
            // The "pers" property carries the skin index to other clients. BuySkin and SelectSkin
            // publish it again when the choice changes.
            Hashtable skinProps = new Hashtable { { "pers", skinIndex } };
            PhotonNetwork.player.SetCustomProperties(skinProps);
            // Keeps at most 13 characters of the device model, and Mathf.Min stops Substring from
            // throwing on shorter names. A 20-character model becomes its first 13 characters; a
            // 6-character model stays whole.
            string defaultName = SystemInfo.deviceModel.Substring(0, Mathf.Min(13, SystemInfo.deviceModel.Length));
            // The name, volumes and look speed use plain PlayerPrefs, while score, diamonds and
            // skins go through ZPlayerPrefs.
            PlayerName.text = PlayerPrefs.GetString("plName", defaultName);
            PhotonNetwork.player.NickName = PlayerPrefs.GetString("plName", defaultName);
            // Setting Slider.value raises onValueChanged when the value differs, so any handlers
            // bound to these sliders also run during Start.
            Volume.value = PlayerPrefs.GetFloat("music vol", 0.5f);
            tSpeedi = PlayerPrefs.GetFloat("tSpeed", 1f);
            // tSensSlider holds the sound-effects volume, which matches setTSens sending its value
            // to the Sfx channel.
            tSensSlider.value = PlayerPrefs.GetFloat("sfx vol", 0.5f);
            tSpeedSlider.value = tSpeedi;
            // Start also fills the tutorial labels, tSelectColor through tUname. UpdateLanguage
            // does not refresh those.
            tVolume.text = Language.Get("BTVOLUME");
            tStart.text = Language.Get("BTSTART");
            tEnterName.text = Language.Get("BTENTERNAME");
            tStartGameBT.text = Language.Get("BTSTARTGAME");
            tOnLoad.text = Language.Get("ONLOAD");
            // Shows the live player count against a fixed 12; three players give "...: 3/12".
            tPlayerInRoom.text = Language.Get("INFPLAYERS") + ": " + PhotonNetwork.playerList.Length + "/12";
            tTheme.text = Language.Get("INFTHEME");
            tInfoStart.text = Language.Get("ERRORSTART");
            tDisconnect.text = Language.Get("DISCONNECT");
            tBomb.text = Language.Get("BOMB");
            tExit.text = Language.Get("EXIT");
            tExitToMenu.text = Language.Get("EXITMENU");
            tTouchTime.text = Language.Get("TOUCHTIME");
            tTouchSpeed.text = Language.Get("TOUCHSPEED");
            tSelectSkin.text = Language.Get("SELECTSKIN");
            tDeleteImage.text = Language.Get("DELETEIMAGE");
            tMyGallery.text = Language.Get("MYGALLERY");
            tSelectColor.text = Language.Get("SELECTCOLOR");
            tSelectPen.text = Language.Get("SELECTPEN");
            tForStartPaint.text = Language.Get("STARTPEN");
            tSelectErase.text = Language.Get("SELECTERASE");
            tForStartErase.text = Language.Get("STARTERASE");
            tSelectBox.text = Language.Get("SELECTBOX");
            tForStartBox.text = Language.Get("STARTBOX");
            tUndo.text = Language.Get("UNDO");
            tFinishTutor.text = Language.Get("FINALTUTOR");
            tSkip.text = Language.Get("SKIPTUT");
            tUname.text = Language.Get("UNAMETUT");
            tMenu.text = Language.Get("TMENU");
            tMovement.text = Language.Get("TMOVE");
            tChat.text = Language.Get("TCHAT");
            tDraw.text = Language.Get("TDRAW");
            tErase.text = Language.Get("TERASE");
            tSMS.text = Language.Get("TSMS");
            tControll.text = Language.Get("TCNTL");
            LanguageCode current = Language.CurrentLanguage();
            // Only the EN code maps to index 0. Any other code is shown as index 1, matching the
            // two branches in UpdateLanguage.
            if (current.ToString() == "EN") {
                languageIndex = 0;
                languageText.text = "ENGLISH";
            }
            else {
                languageIndex = 1;
                languageText.text = "РУССКИЙ";
            }
            // showName stays 0 until BTNameF or OnNickEditEnd sets it to 1, so the name panel
            // opens only on launches before that point. Its field is prefilled with the current
            // name.
            if (PlayerPrefs.GetInt("showName", 0) <= 0) {
                menuPlayerName.text = PlayerName.text;
                ChangeTo(NamePanel);
            }
        }
        else {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// True only after BTPlay, and BTLobby resets it to false. OnConnectedToMaster reads it to
    /// decide whether to join a random room.
    /// </summary>
    private bool isConnecting;

    /// <summary>
    /// Used only when OnPhotonRandomJoinFailed creates a room. The player-count labels still show a
    /// fixed 12.
    /// </summary>
    public byte maxPlayersPerRoom = 12;

    // UI INPUT
    public InputField PlayerName;

    public InputField menuPlayerName;

    // UI PANELS
    public RectTransform MenuPanel;
    public RectTransform GamePanel;
    public RectTransform OptionsPanel;
    /// <summary>
    /// The single panel ChangeTo will hide next. Panels shown directly with SetActive, such as
    /// ColorPanel or ClearPanel, are not tracked here.
    /// </summary>
    RectTransform currentPanel;
    public RectTransform LoadingScreen;
    public RectTransform ESCPanel;

    public RectTransform NamePanel;

    public RectTransform ShopPanel;
    public RectTransform LobbyPanel;
    public RectTransform GalleryPanel;
    public RectTransform ControllPanel;

    public GameObject RoomName;
    public Transform serverListContent;

    Transform panel;

    // UI LOBBY
    List<GameObject> serverList;
    GameObject scroll;
    GameObject selectedObject;
    Color unselectedColor;

    public RectTransform IventPanel;
    public Image iColorBT;
    public Color resetColor;
    public RectTransform ColorPanel;
    public RectTransform ClearPanel;
    public GameObject PlayerTutor, PlayerMenu, CamMenu, UIControll;
    public RectTransform DeleteImagePanel;
    public Text NameInGallery;
    public Text ScoreInGallery;
    public Text DiamondInGallery;
    public Text ThemeGallery;
    public Image[] CoinsGallery;
    public Texture2D trash;
    /// <summary>
    /// Position within screens. It survives leaving the gallery, so reopening it starts at the last
    /// picture viewed.
    /// </summary>
    int picsIndex;
    /// <summary>
    /// The PNG files found in persistentDataPath, refreshed by GetPhotos and again by BTDelete.
    /// </summary>
    System.IO.FileInfo[] screens;
    public MeshRenderer PanelGallery;
    public RectTransform ScoreFinalPanel;
    public Text scoreFinal;
    public RectTransform DiamondFinalPanel;
    public Text diamondFinal;

    /// <summary>
    /// Maps each file's ToString value to that file's bytes. It is cleared on leaving the gallery
    /// and before BTDelete reloads it.
    /// </summary>
    private Dictionary<string, byte[]> screenD = new Dictionary<string, byte[]>();

    public InputField KeyBoardChat;
    public float tSensi;
    public Slider tSensSlider;
    /// <summary>
    /// The saved look speed. setTSpeed applies it to both mouse-look axes.
    /// </summary>
    public float tSpeedi;
    public Slider tSpeedSlider;

    // MISC
    public Text MSG;
    public Text TimerText;
    public RectTransform ServerBTPanel;
    public Text Theme;
    public RectTransform TutorialPanel;

    public GameObject EscButton;
    public RectTransform EscWindowPanel;
    public GameObject infoPlayersInRoom, Timer, BtOpt, BtChat, MinPlayerInfoPanel;

    public string[] languageList;
    string language;
    int languageIndex;
    public Text languageText;

    public Slider Volume;
    int Diamonds;
    public Text DiamondsText;
    public Text DiamondsTextM;
    public Text scoreText;

    // skin
    public Texture2D[] skinList;
    public string[] skinNameList;
    public int[] skinCost;
    public int[] skinOwne;
    public int[] skinKey;
    public int skinIndex;
    public GameObject playerMenu;
    public Text skinName;

    public GameObject buttonBuy;
    public GameObject buttonSelect;

    public AudioClip fxShop;

    [Header("Translation for")]
    public Text tEnterName;
    public Text tStart;
    public Text tVolume;
    public Text tStartGameBT;
    public Text tOnLoad;
    public Text tPlayerInRoom;
    public Text tTheme;
    public Text tInfoStart;
    public Text tDisconnect;
    public Text tBomb;
    public Text tExit;
    public Text tExitToMenu;
    public Text tTouchTime;
    public Text tTouchSpeed;
    public Text tSelectSkin;
    public Text tDeleteImage;
    public Text tMyGallery;
    public Text tSelectColor;
    public Text tSelectPen;
    public Text tForStartPaint;
    public Text tSelectErase;
    public Text tForStartErase;
    public Text tSelectBox;
    public Text tForStartBox;
    public Text tUndo;
    public Text tFinishTutor;
    public Text tSkip;
    public Text tUname;
    public Text tControll;
    public Text tMenu;
    public Text tMovement;
    public Text tChat;
    public Text tDraw;
    public Text tErase;
    public Text tSMS;

    #region UI Methods

    /// <summary>
    /// Reads every PNG in persistentDataPath into screenD, then shows the picture at picsIndex.
    /// Dictionary.Add throws on a repeated key, so screenD must be empty beforehand;
    /// BTBackFromGallery and BTDelete clear it for that reason.
    /// </summary>
    public void GetPhotos() {
        System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(Application.persistentDataPath);

        screens = info.GetFiles("*.png");
        foreach (System.IO.FileInfo f in screens) {
            // The same ToString value is the path that gets read and the key that UpdatePic and
            // BTTrash look up later.
            screenD.Add(f.ToString(), System.IO.File.ReadAllBytes(f.ToString()));
        }

        PanelGallery.enabled = true;

        UpdatePic(picsIndex);
    }

    public void NextPics() {
        // Returning early on an empty list avoids the modulo by zero below.
        if (screens.Length == 0) return;
        // Wraps forward through the list: with 3 files, index 2 goes back to 0.
        picsIndex = (picsIndex + 1) % (screens.Length);
        UpdatePic(picsIndex);
    }

    public void PreviousPics() {
        picsIndex--;
        // Wraps backward: index 0 becomes Length - 1. With no files the index becomes -1, and
        // UpdatePic then only clears the coins.
        if (picsIndex < 0) picsIndex = screens.Length - 1;
        UpdatePic(picsIndex);
    }

    /// <summary>
    /// Turns off all 12 coin icons, so CoinsGallery needs at least 12 entries. For an index in
    /// range, it then reads the picture's theme and star count from the file name, split on '-'. A
    /// name with fewer than two '-' makes the Split indexing throw.
    /// </summary>
    private void UpdatePic(int id) {
        int i = 0;
        do {
            CoinsGallery[i].enabled = false;
            i++;
        } while (i < 12);
        picsIndex = id;
        if (picsIndex < 0 || picsIndex >= screens.Length) return;
        string data = screens[picsIndex].Name;
        // Field 1 is the theme number and field 2 the star count. For fields [x, 7, 4, ...] the
        // theme key is WORD7 and four coins light up.
        string st = data.Split('-')[1].Trim();
        string star = data.Split('-')[2].Trim();
        int starint;
        // If the star field fails to parse, starint stays 0 and no coin is lit.
        int.TryParse(star, out starint);
        int s = starint;
        // Caps the count at the 12 available icons; a count of 15 lights all 12.
        if (s >= 12) {
            s = 12;
        }

        // Lights coins s-1 down to 0. The inner if covers s = 0, where the single pass does
        // nothing and the loop ends.
        do {
            if (s > 0) {
                CoinsGallery[s - 1].enabled = true;
                s--;
            }
        } while (s > 0);

        ThemeGallery.text = Language.Get("WORD" + st, "THM");

        Debug.Log(starint);

        // LoadImage replaces this texture's size and pixels with those of the PNG. Point filtering
        // keeps the pixels hard-edged when the panel scales the image.
        Texture2D t = new Texture2D(48, 48, TextureFormat.RGB24, false);
        t.filterMode = FilterMode.Point;

        // A picture with no loaded bytes leaves the panel with no texture.
        if (screenD.ContainsKey(screens[picsIndex].ToString())) {
            t.LoadImage(screenD[screens[picsIndex].ToString()]);
			
            PanelGallery.material.mainTexture = t;
        }
        else {
            if (PanelGallery != null) {
                PanelGallery.material.mainTexture = null;
            }

        }
    }

    public void BTControllOpen() {
        ChangeTo(ControllPanel);
        // ChangeTo has already activated the panel, so this line only repeats that step.
        ControllPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// In the Game scene, returns to the game panel and sets canPaint back to true on the local
    /// player's draw component. Otherwise it returns to the menu.
    /// </summary>
    public void BTControllClose() {
        if (Application.loadedLevelName == "Game") {
            ChangeTo(GamePanel);
            LevelManager.instance.localPlayer.draw.canPaint = true;
        }
        else {
            ChangeTo(MenuPanel);
        }
    }

    /// <summary>
    /// Opens the delete confirmation only when picsIndex points at a file whose bytes are loaded.
    /// </summary>
    public void BTTrash() {
        if (picsIndex >= 0 && picsIndex < screens.Length && screenD.ContainsKey(screens[picsIndex].ToString())) {
            DeleteImagePanel.gameObject.SetActive(true);
        }
    }

    public void BTTrashEsk() {
        DeleteImagePanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Deletes the current file from disk, then rebuilds screens and screenD from the folder. It
    /// shows the trash texture and clears the coins and theme text. picsIndex is left unchanged,
    /// and UpdatePic's range check handles it if it now points past the end.
    /// </summary>
    public void BTDelete() {
        DeleteImagePanel.gameObject.SetActive(false);

        // Clearing first keeps the following Add calls from hitting keys that are already present.
        screenD.Clear();

        screens[picsIndex].Delete();

        System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(Application.persistentDataPath);
        screens = info.GetFiles("*.png");
        foreach (System.IO.FileInfo f in screens) {
            screenD.Add(f.ToString(), System.IO.File.ReadAllBytes(f.ToString()));
        }

        PanelGallery.material.mainTexture = trash;

        int i = 0;
        do {
            CoinsGallery[i].enabled = false;
            i++;
        } while (i < 12);

        ThemeGallery.text = string.Empty;
    }

    /// <summary>
    /// Connects with isConnecting false, so OnConnectedToMaster does not go on into matchmaking.
    /// </summary>
    public void BTLobby() {
        PhotonNetwork.ConnectUsingSettings(Version);
        isConnecting = false;
    }

    /// <summary>
    /// Copies the menu's name, score and diamond text into the gallery before loading the pictures.
    /// </summary>
    public void BTGallery() {
        NameInGallery.text = PlayerName.text;
        ScoreInGallery.text = scoreText.text;
        DiamondInGallery.text = DiamondsTextM.text;
        ChangeTo(GalleryPanel);

        GetPhotos();

    }

    public void BTBackFromGallery() {
        PanelGallery.enabled = false;
        ChangeTo(MenuPanel);

        // Emptying screenD lets the next GetPhotos Add the same paths again.
        screenD.Clear();
    }

    /// <summary>
    /// Connects only when not already connected, and sets isConnecting so that OnConnectedToMaster
    /// continues with JoinRandomRoom. It also hides the timer and the event panel and resets the
    /// colour button before showing the loading screen.
    /// </summary>
    public void BTPlay() {
        if (!PhotonNetwork.connected) {
            PhotonNetwork.ConnectUsingSettings(Version);
        }
        isConnecting = true;
        Timer.SetActive(false);
        IventPanel.gameObject.SetActive(false);
        iColorBT.color = resetColor;

        ChangeTo(LoadingScreen);
    }

    /// <summary>
    /// Disconnects and goes straight to the menu and the AfterGame scene. OnDisconnectedFromPhoton
    /// then repeats those steps when the disconnect arrives.
    /// </summary>
    public void BTEsc() {
        PhotonNetwork.Disconnect();
        if (ESCPanel.gameObject.activeSelf) {
            ESCPanel.gameObject.SetActive(false);
        }
        ChangeTo(MenuPanel);
        Theme.color = Color.red;
        Application.LoadLevel("AfterGame");
    }

    public void BTOpenEscPanel() {
        ChangeTo(EscWindowPanel);
    }

    public void BTCloseEscPanel() {
        ChangeTo(GamePanel);
    }

    public void BTCloseEsc() {
        ESCPanel.gameObject.SetActive(false);
    }

    public void BTOptions() {
        ChangeTo(OptionsPanel);
        // The Esc button stays hidden when options are opened from the menu. BTOptionsFromGame
        // shows it, and BTBackToMenu hides it again.
        EscButton.SetActive(false);
    }

    /// <summary>
    /// Opens the shop on the saved skin. A skin counts as owned when the ZPlayerPrefs value stored
    /// under skinKey[i] equals skinOwne[i]. Owned skins show the select button; unowned ones show
    /// the buy button with their price.
    /// </summary>
    public void BTShop() {
        ChangeTo(ShopPanel);
        skinIndex = ZPlayerPrefs.GetInt("skinIndex");
        skinName.text = skinNameList[skinIndex];
        if (ZPlayerPrefs.GetInt(skinKey[skinIndex].ToString()) == skinOwne[skinIndex]) {
            buttonBuy.SetActive(false);
            buttonSelect.SetActive(true);
        }
        else {
            buttonSelect.SetActive(false);
            buttonBuy.SetActive(true);
            buttonBuy.transform.GetChild(0).GetComponent<Text>().text = skinCost[skinIndex].ToString();
        }


    }

    public void BTOptionsFromGame() {
        ChangeTo(OptionsPanel);
        EscButton.SetActive(true);
    }

    /// <summary>
    /// In the Game scene, returns to the game panel and sets canPaint true on the local player's
    /// draw component. Elsewhere it returns to the menu.
    /// </summary>
    public void BTBackToMenu() {
        if (Application.loadedLevelName == "Game") {
            EscButton.SetActive(false);
            ChangeTo(GamePanel);
            LevelManager.instance.localPlayer.draw.canPaint = true;
        }
        else {
            ChangeTo(MenuPanel);
        }
    }

    public void BTBackFromShop() {
        ChangeTo(MenuPanel);
        // Puts the saved skin back on the menu model, dropping any skin that was only previewed.
        playerMenu.GetComponent<SkinnedMeshRenderer>().material.mainTexture = skinList[ZPlayerPrefs.GetInt("skinIndex")];
    }

    /// <summary>
    /// Starts the first-run tutorial. It hides the in-game HUD pieces, swaps the menu camera and
    /// model for the tutorial player, and sets showName to 1 so the name panel will not open again.
    /// OnNickEditEnd repeats these same steps.
    /// </summary>
    public void BTNameF() {
        infoPlayersInRoom.SetActive(false);
        Timer.SetActive(false);
        BtOpt.SetActive(false);
        BtChat.SetActive(false);
        MinPlayerInfoPanel.SetActive(false);
        ChangeTo(GamePanel);
        CamMenu.SetActive(false);
        PlayerMenu.SetActive(false);
        PlayerTutor.SetActive(true);
        UIControll.SetActive(true);
        TutorialPanel.gameObject.SetActive(true);
        PlayerPrefs.SetInt("showName", 1);
    }

    public void BTLink() {
        Application.OpenURL("https://social.example/group");
    }

    public void BTExit() {
        Application.Quit();
    }

    /// <summary>
    /// Runs when no room can be joined. It creates a room with a null name, which Photon names
    /// itself, using maxPlayersPerRoom. An AllBuffered RPC is also delivered to players who join
    /// later.
    /// </summary>
    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg) {
        RoomOptions roomOptions = new RoomOptions() { MaxPlayers = maxPlayersPerRoom };
        PhotonNetwork.CreateRoom(null, roomOptions, null);
        Theme.color = Color.green;
        ServerBTPanel.gameObject.SetActive(true);
        photonView.RPC("SetState", PhotonTargets.AllBuffered, LState.START);
    }



    /// <summary>
    /// Trims '*', spaces and apostrophes from both ends and keeps at most 13 characters, so " *Bob'
    /// " becomes "Bob". An empty result falls back to the device-model name. The result is saved
    /// right away and becomes the Photon nickname.
    /// </summary>
    public void OnNickChange(string nick) {
        nick = nick.Trim(new[] { '*', ' ', '\'' });
        if (nick.Length > 0) {
            string news = nick.Substring(0, Mathf.Min(13, nick.Length));
            PlayerPrefs.SetString("plName", news);
            PlayerPrefs.Save();
            PhotonNetwork.player.NickName = news;
            PlayerName.text = news;
        }
        else {
            string news = SystemInfo.deviceModel.Substring(0, Mathf.Min(13, SystemInfo.deviceModel.Length));
            PlayerPrefs.SetString("plName", news);
            PlayerPrefs.Save();
            PhotonNetwork.player.NickName = news;
            PlayerName.text = news;
        }
    }

    /// <summary>
    /// Applies the same name rules as OnNickChange. While the name panel is showing, it also starts
    /// the tutorial the way BTNameF does.
    /// </summary>
    public void OnNickEditEnd(string nick) {
        nick = nick.Trim(new[] { '*', ' ', '\'' });
        if (nick.Length > 0) {
            string news = nick.Substring(0, Mathf.Min(13, nick.Length));
            PlayerPrefs.SetString("plName", news);
            PlayerPrefs.Save();
            PhotonNetwork.player.NickName = news;
            PlayerName.text = news;
        }
        else {
            string news = SystemInfo.deviceModel.Substring(0, Mathf.Min(13, SystemInfo.deviceModel.Length));
            PlayerPrefs.SetString("plName", news);
            PlayerPrefs.Save();
            PhotonNetwork.player.NickName = news;
            PlayerName.text = news;
        }
        if (currentPanel == NamePanel) {
            infoPlayersInRoom.SetActive(false);
            Timer.SetActive(false);
            BtOpt.SetActive(false);
            BtChat.SetActive(false);
            MinPlayerInfoPanel.SetActive(false);
            ChangeTo(GamePanel);
            CamMenu.SetActive(false);
            PlayerMenu.SetActive(false);
            PlayerTutor.SetActive(true);
            UIControll.SetActive(true);
            TutorialPanel.gameObject.SetActive(true);
            PlayerPrefs.SetInt("showName", 1);
        }
    }

    #endregion

    #region Photon Callback

    /// <summary>
    /// The new player's spawn slot is the player count minus one, so the third player to be present
    /// gets slot 2. The Game scene is loaded locally because scene sync is off.
    /// </summary>
    public override void OnJoinedRoom() {
        SetCustomProperties(PhotonNetwork.player, PhotonNetwork.playerList.Length - 1);
        PhotonNetwork.LoadLevel("Game");
    }

    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) {

    }

    /// <summary>
    /// Joins a random room only when the connection was started by BTPlay.
    /// </summary>
    public override void OnConnectedToMaster() {
        Debug.Log("Region:" + PhotonNetwork.networkingPeer.CloudRegion);
        if (isConnecting) {
            PhotonNetwork.JoinRandomRoom();
        }
    }

    public override void OnJoinedLobby() {
        ChangeTo(LobbyPanel);
    }

    /// <summary>
    /// Only the master client renumbers spawn slots, handing out 0 to n-1 in playerList order, so
    /// four remaining players get 0, 1, 2 and 3. Having one client write avoids conflicting values.
    /// </summary>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer disconnetedPlayer) {
        if (PhotonNetwork.isMasterClient) {
            int spawn = 0;
            foreach (PhotonPlayer np in PhotonNetwork.playerList) {
                SetCustomProperties(np, spawn++);
            }
        }
    }

    /// <summary>
    /// Sets only the "spawn" key. Photon merges custom properties, so "score" and "pers" are left
    /// as they were.
    /// </summary>
    void SetCustomProperties(PhotonPlayer player, int position) {
        Hashtable setTo = new Hashtable { { "spawn", position } };
        player.SetCustomProperties(setTo);
    }

    /// <summary>
    /// Closes the Esc panel, returns to the menu, resets the theme colour and server button, and
    /// loads AfterGame.
    /// </summary>
    public override void OnDisconnectedFromPhoton() {
        if (ESCPanel.gameObject.activeSelf) {
            ESCPanel.gameObject.SetActive(false);
        }
        ChangeTo(MenuPanel);
        tPlayerInRoom.gameObject.SetActive(true);
        Theme.color = Color.red;
        ServerBTPanel.gameObject.SetActive(false);
        Application.LoadLevel("AfterGame");
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Hides the panel that ChangeTo last showed, shows the new one and records it. Passing null
    /// only hides the current panel.
    /// </summary>
    public void ChangeTo(RectTransform newPanel) {
        if (currentPanel != null) {
            currentPanel.gameObject.SetActive(false);
        }

        if (newPanel != null) {
            newPanel.gameObject.SetActive(true);
        }

        currentPanel = newPanel;
    }

    #region Icons Game

    public void Icolor() {
        ColorPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Closes the palette, tints the colour button, passes the colour to the local draw component
    /// and sets canPaint back to true.
    /// </summary>
    public void SelectColor(Color c) {
        ColorPanel.gameObject.SetActive(false);
        iColorBT.color = c;
        LevelManager.instance.localPlayer.draw.color = c;
        LevelManager.instance.localPlayer.draw.canPaint = true;
    }

    public void CloseColorPanel() {
        ColorPanel.gameObject.SetActive(false);
        LevelManager.instance.localPlayer.draw.canPaint = true;
    }

    /// <summary>
    /// Each tool button sets both the BrushType and the matching SetTool number on the local
    /// player's draw component.
    /// </summary>
    public void Ipen() {
        LevelManager.instance.localPlayer.draw.Type = BrushType.Pen;
        LevelManager.instance.localPlayer.draw.SetTool(1);
    }

    public void Ieraser() {
        LevelManager.instance.localPlayer.draw.Type = BrushType.Eraser;
        LevelManager.instance.localPlayer.draw.SetTool(2);
    }

    public void Ifill() {
        LevelManager.instance.localPlayer.draw.Type = BrushType.Fill;
        LevelManager.instance.localPlayer.draw.SetTool(3);
    }

    public void Ibox() {
        LevelManager.instance.localPlayer.draw.Type = BrushType.Box;
        LevelManager.instance.localPlayer.draw.SetTool(5);
    }

    public void Icircle() {
        LevelManager.instance.localPlayer.draw.Type = BrushType.Circle;
        LevelManager.instance.localPlayer.draw.SetTool(6);
    }

    public void Iline() {
        LevelManager.instance.localPlayer.draw.Type = BrushType.Line;
        LevelManager.instance.localPlayer.draw.SetTool(7);
    }

    /// <summary>
    /// Only opens the clear confirmation. BTYesClearImage does the actual clearing.
    /// </summary>
    public void Ibomb() {
        ClearPanel.gameObject.SetActive(true);
    }

    public void CloseClearPanel() {
        ClearPanel.gameObject.SetActive(false);
        LevelManager.instance.localPlayer.draw.canPaint = true;
    }

    public void BTYesClearImage() {
        ClearPanel.gameObject.SetActive(false);
        // Bomb runs on the local draw component, and canPaint is then set back to true.
        LevelManager.instance.localPlayer.draw.Bomb();
        LevelManager.instance.localPlayer.draw.canPaint = true;
    }

    public void IUndo() {
        LevelManager.instance.localPlayer.draw.Undo();
    }

    public void IRedo() {
        LevelManager.instance.localPlayer.draw.Redo();
    }

    #endregion

    #region Language

    public void NextLanguage() {
        // Wraps through languageList; with two entries, index 1 goes to 0.
        languageIndex = (languageIndex + 1) % (languageList.Length);
        UpdateLanguage(languageIndex);
    }

    public void PreviousLanguage() {
        languageIndex--;
        if (languageIndex < 0) languageIndex = languageList.Length - 1;
        UpdateLanguage(languageIndex);
    }

    /// <summary>
    /// Index 0 switches to EN and every other index switches to RU, then the main labels are
    /// refreshed. If a LevelManager exists, the current round's theme word is translated again from
    /// its RandomValue.
    /// </summary>
    public void UpdateLanguage(int index) {
        languageIndex = index;
        if (languageIndex == 0) {
            Language.SwitchLanguage("EN");
            tVolume.text = Language.Get("BTVOLUME");
            tStart.text = Language.Get("BTSTART");
            tEnterName.text = Language.Get("BTENTERNAME");
            tStartGameBT.text = Language.Get("BTSTARTGAME");
            tOnLoad.text = Language.Get("ONLOAD");
            tPlayerInRoom.text = Language.Get("INFPLAYERS") + ": " + PhotonNetwork.playerList.Length + "/12";
            tTheme.text = Language.Get("INFTHEME");
            tInfoStart.text = Language.Get("ERRORSTART");
            tDisconnect.text = Language.Get("DISCONNECT");
            tBomb.text = Language.Get("BOMB");
            tExit.text = Language.Get("EXIT");
            tExitToMenu.text = Language.Get("EXITMENU");
            tTouchTime.text = Language.Get("TOUCHTIME");
            tSelectSkin.text = Language.Get("SELECTSKIN");
            tTouchSpeed.text = Language.Get("TOUCHSPEED");
            tDeleteImage.text = Language.Get("DELETEIMAGE");
            tMyGallery.text = Language.Get("MYGALLERY");
            tMenu.text = Language.Get("TMENU");
            tMovement.text = Language.Get("TMOVE");
            tChat.text = Language.Get("TCHAT");
            tDraw.text = Language.Get("TDRAW");
            tErase.text = Language.Get("TERASE");
            tSMS.text = Language.Get("TSMS");
            tControll.text = Language.Get("TCNTL");

            if (LevelManager.instance != null) {
                GameManager.singleton.Theme.text = Language.Get("WORD" + LevelManager.instance.RandomValue.ToString(), "THM");
            }
        }
        else {
            Language.SwitchLanguage("RU");
            tVolume.text = Language.Get("BTVOLUME");
            tStart.text = Language.Get("BTSTART");
            tEnterName.text = Language.Get("BTENTERNAME");
            tStartGameBT.text = Language.Get("BTSTARTGAME");
            tOnLoad.text = Language.Get("ONLOAD");
            tPlayerInRoom.text = Language.Get("INFPLAYERS") + ": " + PhotonNetwork.playerList.Length + "/12";
            tTheme.text = Language.Get("INFTHEME");
            tInfoStart.text = Language.Get("ERRORSTART");
            tDisconnect.text = Language.Get("DISCONNECT");
            tBomb.text = Language.Get("BOMB");
            tExit.text = Language.Get("EXIT");
            tExitToMenu.text = Language.Get("EXITMENU");
            tTouchTime.text = Language.Get("TOUCHTIME");
            tSelectSkin.text = Language.Get("SELECTSKIN");
            tTouchSpeed.text = Language.Get("TOUCHSPEED");
            tDeleteImage.text = Language.Get("DELETEIMAGE");
            tMyGallery.text = Language.Get("MYGALLERY");
            tMenu.text = Language.Get("TMENU");
            tMovement.text = Language.Get("TMOVE");
            tChat.text = Language.Get("TCHAT");
            tDraw.text = Language.Get("TDRAW");
            tErase.text = Language.Get("TERASE");
            tSMS.text = Language.Get("TSMS");
            tControll.text = Language.Get("TCNTL");

            if (LevelManager.instance != null) {
                GameManager.singleton.Theme.text = Language.Get("WORD" + LevelManager.instance.RandomValue.ToString(), "THM");
            }
        }

        // The name shown for the language comes from languageList, not from the code that was
        // switched to.
        languageText.text = languageList[languageIndex];
    }

    #endregion

    public void BTChangeTheme() {
        // Only raises LevelManager's wantSend flag; LevelManager carries out the change.
        LevelManager.instance.wantSend = true;
    }

    public void SetMasterVolume(float value) {
        // Sends the slider value to the Music channel of AudioManager.
        AudioManager.instance.SetVolume(value, AudioManager.AudioChannel.Music);
    }

    public void setTSens(float value) {
        AudioManager.instance.SetVolume(value, AudioManager.AudioChannel.Sfx);
    }

    /// <summary>
    /// Saves the look speed at once. It applies the value to both mouse-look axes only in the Game
    /// scene with a local player present; otherwise it takes effect from the saved value.
    /// </summary>
    public void setTSpeed(float value) {
        tSpeedi = value;
        PlayerPrefs.SetFloat("tSpeed", tSpeedi);
        PlayerPrefs.Save();
        if (Application.loadedLevelName == "Game" && LevelManager.instance.localPlayer != null) {
            LevelManager.instance.localPlayer.mouseLook.XSensitivity = tSpeedi;
            LevelManager.instance.localPlayer.mouseLook.YSensitivity = tSpeedi;
        }
    }

    #region Shop

    public void NextSkin() {
        // Wraps forward through skinList, from the last skin back to 0.
        skinIndex = (skinIndex + 1) % (skinList.Length);
        UpdateSkin(skinIndex);
    }

    public void PreviousSkin() {
        skinIndex--;
        if (skinIndex < 0) skinIndex = skinList.Length - 1;
        UpdateSkin(skinIndex);
    }

    /// <summary>
    /// Previews the skin on the menu model without saving it. The buy or select button depends on
    /// the same ownership check used in BTShop.
    /// </summary>
    void UpdateSkin(int id) {
        skinIndex = id;

        Debug.Log("skinIndex: " + skinIndex);

        playerMenu.GetComponent<SkinnedMeshRenderer>().material.mainTexture = skinList[id];
        skinName.text = skinNameList[id];
        if (ZPlayerPrefs.GetInt(skinKey[id].ToString()) == skinOwne[id]) {
            buttonBuy.SetActive(false);
            buttonSelect.SetActive(true);
        }
        else {
            buttonSelect.SetActive(false);
            buttonBuy.SetActive(true);
            buttonBuy.transform.GetChild(0).GetComponent<Text>().text = skinCost[id].ToString();
        }
    }

    /// <summary>
    /// Reads the diamond count again from storage before checking the price. With 120 diamonds and
    /// a cost of 100, 20 are saved. The skin is then marked owned, selected, saved, and published
    /// as "pers".
    /// </summary>
    public void BuySkin() {
        Diamonds = ZPlayerPrefs.GetInt("diamond");
        if (Diamonds >= skinCost[skinIndex]) {
            AudioManager.instance.PlaySound2D(fxShop);
            Diamonds -= skinCost[skinIndex];
            ZPlayerPrefs.SetInt("diamond", Diamonds);
            DiamondsText.text = Diamonds.ToString();
            DiamondsTextM.text = Diamonds.ToString();

            ZPlayerPrefs.SetInt(skinKey[skinIndex].ToString(), skinOwne[skinIndex]);
            ZPlayerPrefs.SetInt("skinIndex", skinIndex);
            ZPlayerPrefs.Save();
            ChangeTo(MenuPanel);
            Hashtable setTo = new Hashtable { { "pers", skinIndex } };
            PhotonNetwork.player.SetCustomProperties(setTo);
        }
        else {
            // Not enough diamonds: the coroutine is started by its name and pulses the diamond
            // label.
            StartCoroutine("AnimDiamondText");
        }
    }

    public void SelectSkin() {
        ZPlayerPrefs.SetInt("skinIndex", skinIndex);
        ZPlayerPrefs.Save();
        ChangeTo(MenuPanel);

        Hashtable setTo = new Hashtable { { "pers", skinIndex } };
        PhotonNetwork.player.SetCustomProperties(setTo);
    }

    /// <summary>
    /// Runs for about one second. PingPong(t*7, 1) rises and falls every 2/7 of a second, so the
    /// font size swings between 50 and 70 roughly three and a half times.
    /// </summary>
    System.Collections.IEnumerator AnimDiamondText() {
        float spawnDelay = 1.0f;
        float spawnTimer = 0;
        while (spawnTimer < spawnDelay) {
            DiamondsText.fontSize = (int)Mathf.Lerp(50, 70, Mathf.PingPong(spawnTimer * 7.0f, 1));
            spawnTimer += Time.deltaTime;
            yield return null;
        }
    }

    #endregion

    #endregion
}
