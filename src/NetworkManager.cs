/*
 * Runs the round loop of a networked drawing game on Photon: every client runs the LState machine
 * in LevelManager.Update each frame, but only the master client decides transitions and broadcasts
 * them through RPCs, with deadlines in Photon server time. A round goes START, COUNTDOWN, FIGHT
 * (drawing), VOITING (pictures voted on in batches of up to four, leaders carried forward until
 * one winner remains) and FINISHED (screenshot, reset, NextRound after three seconds). One-shot
 * flags make each state's setup run once per round, and the static AllPlayer registry maps Photon
 * player IDs to Player components.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ExitGames.Client.Photon;

/// <summary>
/// SetState maps 1 to 5 onto these values in declared order, so the numbers the master sends and
/// this order must stay in step.
/// </summary>
public enum LState
{
    START,
    COUNTDOWN,
    FIGHT,
    VOITING,
    FINISHED
};

public class LevelManager : Photon.MonoBehaviour
{
    /// <summary>
    /// Start keeps the first instance here and destroys the GameObject of any later one; nothing
    /// shown clears it again.
    /// </summary>
    public static LevelManager instance;

    private List<Player> playerControllers = new List<Player>();

    public Player localPlayer;
    private UnityEngine.UI.Text messagesGUI;
    
    public GameObject Lobby4Planes;
    public GameObject WinnerPanel;
    public GameObject WinnerPlane;
    public UnityEngine.UI.Text WinnerText;
    public UnityEngine.UI.Text WinnerLOGO;

    /// <summary>
    /// spawnToLobby and spawnToGame are indexed by each player's "spawn" custom property, so both
    /// need an entry for every spawn index in use.
    /// </summary>
    public Transform[] spawnIncome;
    public Transform[] spawnToLobby;
    public Transform[] spawnToGame;

    /// <summary>
    /// Planes and TextPlanes are indexed by the same "spawn" value in StartFight, giving each
    /// player a drawing surface and a nameplate.
    /// </summary>
    public GameObject[] Planes;
    public MeshRenderer[] PlanesTexture;

    public UnityEngine.UI.Text[] TextPlanes;

    /// <summary>
    /// Slots 0 to 3 are addressed directly, so LobbyPlanes needs at least four entries, each with a
    /// Renderer and a VoitPlane, and LobbyPlanesText at least four texts.
    /// </summary>
    public GameObject[] LobbyPlanes;

    public UnityEngine.UI.Text[] LobbyPlanesText;

    int VotedPlayer = 0;
    /// <summary>
    /// Master-only queue of players not yet shown in the current voting pass; CallForVoiting takes
    /// from its front.
    /// </summary>
    private List<Player> AllVPlayers;

    /// <summary>
    /// Keyed by Photon player ID in ascending order; rebuilt in StartFight, cleared in FINISHED,
    /// trimmed on disconnect, and GetPlayer throws for an ID not in it.
    /// </summary>
    private static SortedDictionary<int, Player> AllPlayer = new SortedDictionary<int, Player>(); 

    public LState state;

    /// <summary>
    /// Set to zero by StartFight and StopFight; FIGHT shows "GO!" while it is at most 1.3 seconds.
    /// </summary>
    private float gameTime;

    private float TimeRound = 240;
    private float TimeForVoiting = 15;

    public double startTimestamp;

    private UnityEngine.UI.Text Timer;

    /// <summary>
    /// Deadlines in Photon time, set through SetTR and SetTV; VOITING also pushes startTimeVoiting
    /// forward locally after each batch.
    /// </summary>
    private double startTimeRound;
    private double startTimeVoiting;

    /// <summary>
    /// listInSet holds the players shown in the current batch; WinnerList collects each batch's
    /// leaders, from which the next pass or the winner is taken.
    /// </summary>
    private List<Player> listInSet = new List<Player>();
    private List<Player> WinnerList = new List<Player>();

    /// <summary>
    /// Finished, Voiting and startVoitServer make their blocks run once, HaveTheWinner marks that
    /// ShowWin has run; the last three reset in FINISHED, Finished in StartFight.
    /// </summary>
    private bool Finished = false;
    private bool Voiting = false;
    private bool startVoitServer = false;
    private bool HaveTheWinner = false;

    public Texture2D Disconnected;

    /// <summary>
    /// Next seconds value at which FormatTime plays a tick; it counts from 9 down to -1 within a
    /// round and is reset to 9 only in FINISHED.
    /// </summary>
    private int DiapEnd = 9;
    private int list = 0;
    private int corent = 0;
   
    /// <summary>
    /// While true, the master picks and broadcasts a new theme on its next START or COUNTDOWN
    /// frame; NextRound and the T key set it.
    /// </summary>
    public bool wantSend = true;

    /// <summary>
    /// Set when Return opens the chat input; while true, Return does not reopen it and T and the
    /// drawing hotkeys are ignored.
    /// </summary>
    public bool PCChat = false;
    private bool TG = false;
    private bool TL = false;

    private GameObject ui;

    public AudioClip fxStart;
    public AudioClip fxEnd;
    public AudioClip EndSeconds;
    public AudioClip EndRing;
    public AudioClip fxWinner;
    public AudioClip fxCoin;
    public AudioClip fxDoor;

    private float nextUpdt;

    #region Word

    /// <summary>
    /// Theme number from TakeRandomValue, used for the localisation key and the screenshot file
    /// name.
    /// </summary>
    public int RandomValue = 0;

    #endregion

    #region Start

    /// <summary>
    /// Needs GameManager.singleton to exist already, since every UI reference and the first panel
    /// switch come from it.
    /// </summary>
    void Start()
    {
        if (instance == null)
        {
            instance = this;

            messagesGUI = GameManager.singleton.MSG;
            Timer = GameManager.singleton.TimerText;
            GameManager.singleton.ChangeTo(GameManager.singleton.GamePanel);
            GameManager.singleton.tPlayerInRoom.text = Language.Get("INFPLAYERS") + ": " + PhotonNetwork.playerList.Length.ToString() + "/12";
            Spawner();
            messagesGUI.text = string.Empty;
            WinnerPanel.SetActive(false);
            GameManager.singleton.Theme.text = string.Empty;
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
    #endregion

    #region Spawn
    /// <summary>
    /// The prefab name is the "pers" custom property plus one, so pers 0 loads "Player1"; the
    /// property must already hold an int.
    /// </summary>
    protected void Spawner()
    {
        Transform _spawnPoint = spawnToLobby[Random.Range(0, spawnToLobby.Length)];

        int ID = (int)PhotonNetwork.player.CustomProperties["pers"] + 1;

        GameObject clone = PhotonNetwork.Instantiate("Player" + ID.ToString(), _spawnPoint.position, _spawnPoint.rotation, 0);

        localPlayer = clone.GetComponent<Player>();

        AudioManager.instance.playerT = localPlayer.transform.GetChild(0);
    }
    #endregion

    #region GenerateWord
    /// <summary>
    /// Random.Range with int bounds excludes the upper one, so values run from 1 to 199.
    /// </summary>
    void TakeRandomValue()
    {
        RandomValue = Random.Range(1, 200);
    }

    /// <summary>
    /// Buffered sends also reach later joiners; value 42, for example, looks up "WORD42" with "THM"
    /// as the second argument.
    /// </summary>
    [PunRPC]
    void sendRandomValue(int value)
    {
        RandomValue = value;
        GameManager.singleton.Theme.text = Language.Get("WORD" + RandomValue.ToString(), "THM");
    }
    #endregion

    #region KEYSINPUT
    /// <summary>
    /// Runs every frame in every state: Escape or Tab close the colour or clear panels or toggle
    /// options, turning painting off while a panel is open; Return confirms a pending clear or
    /// exit, else opens chat.
    /// </summary>
    private void KeysInput()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Tab))
        {
            if (!GameManager.singleton.OptionsPanel.gameObject.activeSelf)
            {
                if (GameManager.singleton.ClearPanel.gameObject.activeSelf || GameManager.singleton.ColorPanel.gameObject.activeSelf)
                {
                    GameManager.singleton.ClearPanel.gameObject.SetActive(false);
                    GameManager.singleton.ColorPanel.gameObject.SetActive(false);
                    localPlayer.draw.canPaint = true;
                }
                else
                {
                    GameManager.singleton.ChangeTo(GameManager.singleton.OptionsPanel);
                    GameManager.singleton.EscButton.SetActive(true);
                    localPlayer.draw.canPaint = false;
                }
            }
            else
            {
                GameManager.singleton.ChangeTo(GameManager.singleton.GamePanel);
                GameManager.singleton.EscButton.SetActive(false);
                localPlayer.draw.canPaint = true;
            }
        }

        if (Input.GetKeyDown(KeyCode.Return))
        {
            if (GameManager.singleton.ClearPanel.gameObject.activeSelf)
            {
                localPlayer.draw.Bomb();
                localPlayer.draw.canPaint = true;
                GameManager.singleton.ClearPanel.gameObject.SetActive(false);
            }
            else if (GameManager.singleton.EscWindowPanel.gameObject.activeSelf)
            {
                PhotonNetwork.Disconnect();
                if (GameManager.singleton.EscWindowPanel.gameObject.activeSelf)
                {
                    GameManager.singleton.EscWindowPanel.gameObject.SetActive(false);
                }
                GameManager.singleton.ChangeTo(GameManager.singleton.MenuPanel);
                Application.LoadLevel("AfterGame");
            }
            else
            {
                if (!PCChat)
                {
                    PCChat = true;
                    GameManager.singleton.KeyBoardChat.ActivateInputField();
                    localPlayer.canControll = false;
                }
            }
        }

        // Before the round starts the master can press T to reroll the theme; the START or
        // COUNTDOWN branch of Update then sends it.
        if (PhotonNetwork.isMasterClient)
        {
            if (state == LState.START || state == LState.COUNTDOWN)
            {
                if (Input.GetKeyDown(KeyCode.T) && !PCChat)
                {
                        wantSend = true;
                }
            }
        }
    }

    /// <summary>
    /// Called only during FIGHT: 1 toggles the colour panel, 2 to 7 pick a brush and its SetTool
    /// index, C toggles the clear confirmation, Z and X undo and redo.
    /// </summary>
    private void KeysIvent()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1) && !PCChat)
        {
            if (GameManager.singleton.ColorPanel.gameObject.activeSelf)
            {
                GameManager.singleton.CloseColorPanel();
                localPlayer.draw.canPaint = true;
            }
            else
            {
                localPlayer.draw.canPaint = false;
                GameManager.singleton.Icolor();
            }
        }

        if (Input.GetKeyDown(KeyCode.Alpha2) && !PCChat)
        {
            localPlayer.draw.Type = BrushType.Pen;
            localPlayer.draw.SetTool(1);
        }

        if (Input.GetKeyDown(KeyCode.Alpha3) && !PCChat)
        {
            localPlayer.draw.Type = BrushType.Eraser;
            localPlayer.draw.SetTool(2);
        }

        if (Input.GetKeyDown(KeyCode.Alpha4) && !PCChat)
        {
            localPlayer.draw.Type = BrushType.Fill;
            localPlayer.draw.SetTool(3);
        }

        if (Input.GetKeyDown(KeyCode.Alpha5) && !PCChat)
        {
            localPlayer.draw.Type = BrushType.Box;
            localPlayer.draw.SetTool(5);
        }

        if (Input.GetKeyDown(KeyCode.Alpha6) && !PCChat)
        {
            localPlayer.draw.Type = BrushType.Circle;
            localPlayer.draw.SetTool(6);
        }

        if (Input.GetKeyDown(KeyCode.Alpha7) && !PCChat)
        {
            localPlayer.draw.Type = BrushType.Line;
            localPlayer.draw.SetTool(7);
        }

        //Clear
        if (Input.GetKeyDown(KeyCode.C) && !PCChat)
        {
            if (GameManager.singleton.ClearPanel.gameObject.activeSelf)
            {
                GameManager.singleton.ClearPanel.gameObject.SetActive(false);
                localPlayer.draw.canPaint = true;
            }
            else
            {
                localPlayer.draw.canPaint = false;
                GameManager.singleton.Ibomb();
            }
        }

        //Undo
        if (Input.GetKeyDown(KeyCode.Z) && !PCChat)
        {
            localPlayer.draw.Undo();
        }

        //Redo
        if (Input.GetKeyDown(KeyCode.X) && !PCChat)
        {
            localPlayer.draw.Redo();
        }

    }
    #endregion

    #region UPDATE
    /// <summary>
    /// Every client runs this, but only branches guarded by isMasterClient send RPCs, so the master
    /// drives all transitions except the local switch to VOITING in FIGHT and the local return to
    /// START in NextRound.
    /// </summary>
    private void Update()
    {
        gameTime += Time.deltaTime;

        KeysInput();

        if (state == LState.FIGHT)
        {
            KeysIvent();
        }

        switch (state)
        {
            #region START
            case LState.START:
                {
                    messagesGUI.text = string.Empty;
                    {
                        if (PhotonNetwork.playerList.Length < 4)
                        {
                            GameManager.singleton.MinPlayerInfoPanel.SetActive(true);
                        }
                        else
                        {
                            GameManager.singleton.MinPlayerInfoPanel.SetActive(false);
                        }

                        if (PhotonNetwork.isMasterClient)
                        {
                            if (!GameManager.singleton.ServerBTPanel.gameObject.activeSelf)
                            {
                                GameManager.singleton.ServerBTPanel.gameObject.SetActive(true);
                            }



                            if (wantSend)
                            {
                                TakeRandomValue();

                                photonView.RPC("sendRandomValue", PhotonTargets.AllBuffered, RandomValue);

                                wantSend = false;
                            }


                            // With four or more players the countdown shortens as the room fills:
                            // 4 to 8 give 20 seconds, 9 to 11 give 10, 12 or more give 4; six
                            // players yield PhotonNetwork.time + 20.
                            if (PhotonNetwork.playerList.Length > 3)
                            {
                                if (PhotonNetwork.playerList.Length <= 8)
                                {
                                    photonView.RPC("StartCountdown", PhotonTargets.AllBuffered, PhotonNetwork.time + 20);
                                }
                                else if (PhotonNetwork.playerList.Length < 12)
                                {
                                    photonView.RPC("StartCountdown", PhotonTargets.AllBuffered, PhotonNetwork.time + 10);
                                }
                                else
                                {
                                    photonView.RPC("StartCountdown", PhotonTargets.AllBuffered, PhotonNetwork.time + 4);
                                }

                                photonView.RPC("SetState", PhotonTargets.AllBuffered, 2);
                            }


                        }
                    }
                }
                break;
            #endregion
            #region COUNTDOWN
            case LState.COUNTDOWN:
                {
                    if (GameManager.singleton.MinPlayerInfoPanel.activeSelf)
                    {
                        GameManager.singleton.MinPlayerInfoPanel.SetActive(false);
                    }

                    
                    

                    if (PhotonNetwork.isMasterClient)
                    {

                        if(wantSend)
                        {
                            TakeRandomValue();

                            photonView.RPC("sendRandomValue", PhotonTargets.AllBuffered, RandomValue);

                            wantSend = false;
                        }

                    }


                    // One plus the truncated remainder, so 12.4 s shows 13 and 0.5 s shows 1;
                    // truncation toward zero means SYNC appears only once the timestamp is two or
                    // more seconds past, as when it is still 0 or stale.
                    int countdownValue = 1 + (int)(startTimestamp - PhotonNetwork.time);

                    if (countdownValue < 0)
                    {
                        messagesGUI.text = Language.Get("SYNC");
                    }
                    else
                    {
                        messagesGUI.text = Language.Get("NEXTROUND") + "\r\n" + countdownValue.ToString();
                    }
                    // Only the master ends the countdown; others keep the message until its
                    // SetState(3) arrives.
                    if (PhotonNetwork.time >= startTimestamp)
                    {
                        if (PhotonNetwork.isMasterClient)
                        {
                            photonView.RPC("SetTR", PhotonTargets.All, (float)PhotonNetwork.time + TimeRound);
                            photonView.RPC("SetState", PhotonTargets.AllBuffered, 3);
                        }
                    }
                }
                break;
            #endregion
            #region FIGHT
            case LState.FIGHT:
                {
                    if (!TG)
                    {
                        StartFight();

                        TG = true;
                    }

                    if (gameTime > 1.3f)
                    {
                        messagesGUI.text = string.Empty;
                    }
                    else
                    {
                        messagesGUI.text = "GO!";
                    }

                    // Truncated whole seconds, so 125.7 s left reads 02:05 through FormatTime.
                    float countdownValue = (int)(startTimeRound - PhotonNetwork.time);

                    Timer.text = FormatTime(countdownValue);

                    if (PhotonNetwork.time >= startTimeRound)
                    {
                        Timer.text = "00:00";
                        if (PhotonNetwork.isMasterClient)
                        {
                            photonView.RPC("SetTV", PhotonTargets.All, (float)PhotonNetwork.time + TimeForVoiting);
                            photonView.RPC("SetState", PhotonTargets.AllBuffered, 4);
                        }
                        // Every client leaves FIGHT on its own clock here, without waiting for the
                        // master's SetState(4).
                        state = LState.VOITING;
                    }
                }
                break;
            #endregion
            #region VOITING
            case LState.VOITING:
                {
                    if (!TL)
                    {
                        // Run once: the local player is disabled while moved to its lobby spawn,
                        // then switched to voting mode with the coin shown.
                        int spawnPos = (int)localPlayer.photonView.owner.CustomProperties["spawn"];

                        localPlayer.enabled = false;
                        localPlayer.transform.position = spawnToLobby[spawnPos].position;
                        localPlayer.transform.rotation = spawnToLobby[spawnPos].rotation;
                        localPlayer.enabled = true;

                        GameManager.singleton.IventPanel.gameObject.SetActive(false);

                        localPlayer.draw.SetTool(0);

                        localPlayer.draw.moneta.SetActive(true);

                        localPlayer.draw.Type = BrushType.Voiting;

                        GameManager.singleton.CloseColorPanel();
                                        
                        TL = true;
                    }

                    // Same rounding as COUNTDOWN: 14.2 s left shows 00:15.
                    int countdownValue = 1 + (int)(startTimeVoiting - PhotonNetwork.time);

                    Timer.text = FormatTime(countdownValue);

                    if (!Voiting)
                    {
                        messagesGUI.text = Language.Get("STARTVOIT");

                        Invoke("clearMSG", 3.5f);
                        StopFight(); 
                        Voiting = true;
                    }

                    // The master snapshots the registry in ID order as the voting queue and shows
                    // the first batch.
                    if (!startVoitServer)
                    {
                        if (PhotonNetwork.isMasterClient)
                        {
                            startVoitServer = true;
                            AllVPlayers = GetAllPlayers();
                            CallForVoiting();
                        }
                    }

                    // Each client sets its own next deadline and hides the four slots; only the
                    // master decides what follows.
                    if (PhotonNetwork.time >= startTimeVoiting)
                    {
                        startTimeVoiting = (float)PhotonNetwork.time + TimeForVoiting;

                        LobbyPlanes[0].SetActive(false);
                        LobbyPlanes[1].SetActive(false);
                        LobbyPlanes[2].SetActive(false);
                        LobbyPlanes[3].SetActive(false);

                        if (PhotonNetwork.isMasterClient)
                        {
                            // With at most one queued player and no winner, the pass closes:
                            // leaders go to WinnerList, a single unshown player joins them
                            // unvoted, and several candidates start a new pass while one is
                            // declared winner. Six players give batches of four and two, then a
                            // pass over the leaders of both.
                            if (AllVPlayers.Count <= 1 && !HaveTheWinner)
                            {
                                AddWinnerFromSet();

                                if (AllVPlayers.Count == 1)
                                {
                                    WinnerList.Add(AllVPlayers[0]);
                                    AllVPlayers.RemoveAt(0);

                                    // The unvoted player was added last, so reversing puts it in
                                    // slot 0 of the next pass.
                                    WinnerList.Reverse();
                                }

                                if (WinnerList.Count > 1)
                                {
                                    AllVPlayers = WinnerList;
                                    CallForVoiting();
                                }
                                else
                                {
                                    photonView.RPC("ShowWin", PhotonTargets.All, WinnerList[0].photonView.owner.ID);
                                }
                            }
                            else
                            {
                                // With more than one queued player the next batch is shown; once
                                // ShowWin has run, the next deadline moves everyone to FINISHED.
                                if (!HaveTheWinner)
                                {
                                    AddWinnerFromSet();
                                    CallForVoiting();
                                }
                                else
                                {
                                    photonView.RPC("SetState", PhotonTargets.AllBuffered, 5);
                                }
                            }
                        }
                    }
                }
                break;
            #endregion
            #region FINISHED
            case LState.FINISHED:
                {
                    // TakeScreen must run before savePoints is reset, since the file name includes
                    // the score.
                    if (!Finished)
                    {
                        //Получаем текущую текстуру самого себя:
                        TakeScreen();

                        WinnerPanel.SetActive(false);
                        TL = false;
                        TG = false;
                        Voiting = false;
                        startVoitServer = false;
                        HaveTheWinner = false;

                        localPlayer.savePoints = 0;

                        DiapEnd = 9;

                        AllPlayer.Clear();
                        listInSet.Clear();
                        WinnerList.Clear();

                        localPlayer.draw.Bomb();

                        GameManager.singleton.tPlayerInRoom.gameObject.SetActive(true);
                        GameManager.singleton.Timer.SetActive(false);

                        // Finished stays true until StartFight, so this block runs once per round.
                        Finished = true;

                        Invoke("NextRound", 3);
                    }
                }
                break;
                #endregion
        }
    }
    #endregion
    #region ScreenShot

    /// <summary>
    /// Encodes the local drawing texture as PNG and writes it under persistentDataPath; write
    /// errors are not caught here.
    /// </summary>
    public void TakeScreen()
    {
        Texture2D textureNew = localPlayer.draw.textureNew;

        //Кодируем текстуру в формат PNG:
        byte[] textureBytes = textureNew.EncodeToPNG();

        //Сохраняем файл на диск:
        string fileName = ScreenShotName(RandomValue, localPlayer.savePoints);

        System.IO.File.WriteAllBytes(fileName, textureBytes);
    }

    /// <summary>
    /// Theme 42 and score 3 give persistentDataPath/scr-42-3-&lt;local time&gt;.png, so two saves
    /// in the same second with the same values share a name and WriteAllBytes overwrites the first.
    /// </summary>
    public static string ScreenShotName(int randValue, int score)
    {
        
        return string.Format("{0}/scr-{1}-{2}-{3}.png", Application.persistentDataPath,
                             randValue, score, System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
    }

    #endregion
    #region NextRound

    /// <summary>
    /// Sets START locally without an RPC, asks for a fresh theme and reopens the room below twelve
    /// players.
    /// </summary>
    void NextRound()
    {
        wantSend = true;

        state = LState.START;

        if (PhotonNetwork.playerList.Length < 12)
        {
            PhotonNetwork.room.open = true;
        }
    }
    #endregion
    #region clearMSG
    void clearMSG()
    {
        messagesGUI.text = string.Empty;
    }
    #endregion
    #region Timer
    /// <summary>
    /// Zero-pads minutes and seconds, e.g. 125 gives "02:05"; at 00:09 it starts the ending music,
    /// ticks each second to 00:01 and rings at 00:00, each once because DiapEnd moves past the
    /// matched second.
    /// </summary>
    public string FormatTime(float time)
    {
        string m = Mathf.Floor(time / 60).ToString("00");
        string s = Mathf.Floor(time % 60).ToString("00");

        if (m == "00" && s == DiapEnd.ToString("00"))
        {
            if (DiapEnd == 9)
            {
                AudioManager.instance.PlayMusic(MusicManager.singleton.menuTheme[1]);
                
            }
            DiapEnd--;
            if (DiapEnd >= 0)
            {
                AudioManager.instance.PlaySound2D(EndSeconds);
            }
            else if(DiapEnd == -1)
            {
                AudioManager.instance.PlaySound2D(EndRing);
            }
        }
        return (m + ":" + s);
    }
    #endregion
    #region TPPlayers
    /// <summary>
    /// Disables each Player component during its move, as VOITING does for the local player.
    /// </summary>
    private void TeleportToLobby()
    {
        List<Player> players = GetAllPlayers();
        foreach (var r in players)
        {
            int spawnPos = (int)r.photonView.owner.CustomProperties["spawn"];

            r.enabled = false;
            r.transform.position = spawnToLobby[spawnPos].position;
            r.transform.rotation = spawnToLobby[spawnPos].rotation;
            r.enabled = true;
        }
    }
    #endregion

    #region Voiting

    /// <summary>
    /// Takes up to four players from the queue front into slots 0 to 3, the bound fixed at the
    /// start, so six queued leave two; a player with a null owner is removed without ShowPic or
    /// listInSet entry.
    /// </summary>
    private void CallForVoiting()
    {
        int AllPlayerCount = AllVPlayers.Count;

        for (int i = 0; i < Mathf.Min(4, AllPlayerCount); i++)
        {
            if (AllVPlayers[0].photonView.owner != null)
            {
                photonView.RPC("ShowPic", PhotonTargets.All, i, AllVPlayers[0].photonView.owner.ID);
                listInSet.Add(AllVPlayers[0]);
            }

            AllVPlayers.RemoveAt(0);
        }

        photonView.RPC("canVoit", PhotonTargets.All);
    }

    [PunRPC]
    void canVoit()
    {
        localPlayer.draw.canVote = true;
        localPlayer.draw.moneta.SetActive(true);

    }

    /// <summary>
    /// Resets p's Points to 0 so votes count per batch; p must be in AllPlayer.
    /// </summary>
    [PunRPC]
    void ShowPic(int i, int p)
    {
        GetPlayer(p).Points = 0;

        LobbyPlanes[i].SetActive(true);
        LobbyPlanes[i].GetComponent<Renderer>().material.mainTexture = GetPlayer(p).draw.textureNew;
        LobbyPlanes[i].GetComponent<VoitPlane>().id = p;
        LobbyPlanes[i].GetComponent<VoitPlane>().p = GetPlayer(p);
        LobbyPlanesText[i].text = GetPlayer(p).photonView.owner.NickName;
            
    }

    /// <summary>
    /// On every client: the winner's client adds a stored diamond, and each client adds its own
    /// savePoints to its stored score, so stored 10 plus 3 shows "+3" and saves 13.
    /// </summary>
    [PunRPC]
    void ShowWin(int p)
    {
        HaveTheWinner = true;

        if (GetPlayer(p).photonView.isMine)
        {
            int dmd = ZPlayerPrefs.GetInt("diamond", 0, true);
            dmd++;
            GameManager.singleton.DiamondsText.text = dmd.ToString();
            GameManager.singleton.DiamondsTextM.text = dmd.ToString();
            ZPlayerPrefs.SetInt("diamond", dmd);
            AudioManager.instance.PlaySound2D(fxWinner);
            GameManager.singleton.DiamondFinalPanel.gameObject.SetActive(true);
        }
        else
        {
            AudioManager.instance.PlaySound2D(fxEnd);
        }

        localPlayer.draw.canVote = false;

        localPlayer.draw.moneta.SetActive(false);

        WinnerPanel.SetActive(true);
        WinnerPlane.GetComponent<Renderer>().material.mainTexture = GetPlayer(p).draw.textureNew;
        WinnerPlane.GetComponent<VoitPlane>().p = GetPlayer(p);
        WinnerText.text = GetPlayer(p).photonView.owner.NickName;
        WinnerLOGO.text = Language.Get("WLOGO");
       
        GameManager.singleton.ScoreFinalPanel.gameObject.SetActive(true);

        int _score = ZPlayerPrefs.GetInt("score", 0, true);

        GameManager.singleton.scoreFinal.text = "+" + localPlayer.savePoints.ToString();

        int sc = _score + localPlayer.savePoints;

        // This is the Photon Hashtable from ExitGames.Client.Photon, which SetCustomProperties
        // takes.
        Hashtable customProperties = new Hashtable();

        customProperties.Add("score", sc);

        PhotonNetwork.player.SetCustomProperties(customProperties);

        ZPlayerPrefs.SetInt("score", sc);
        ZPlayerPrefs.Save();

        GameManager.singleton.scoreText.text = sc.ToString();
                
       // The winner panel stays up five seconds until the master, seeing HaveTheWinner, moves to
       // FINISHED.
       startTimeVoiting = (float)PhotonNetwork.time + 5;
    }

    /// <summary>
    /// Sorts with Player's own ordering, takes index 0 as leader and adds following players while
    /// each ties on Points with the one before, up to four; points 5, 5, 3 add two. An empty
    /// listInSet throws at index 0.
    /// </summary>
    void AddWinnerFromSet()
    {
        listInSet.Sort();

        if (listInSet.Count > 1)
        {
            WinnerList.Add(listInSet[0]);

            if (listInSet[0].Points == listInSet[1].Points)
            {
                WinnerList.Add(listInSet[1]);

                if (listInSet.Count > 2 && listInSet[1].Points == listInSet[2].Points)
                {
                    WinnerList.Add(listInSet[2]);

                    if (listInSet.Count > 3 && listInSet[2].Points == listInSet[3].Points)
                    {
                        WinnerList.Add(listInSet[3]);
                    }
                }
            }
        }
        else
        {
            WinnerList.Add(listInSet[0]);
        }

        listInSet.Clear();
    }

    /// <summary>
    /// GetPlayer throws if the id is not registered.
    /// </summary>
    public void AddVote(int id)
    {
        if (GetPlayer(id).photonView.owner != null)
        {
            photonView.RPC("SyncLikes", PhotonTargets.All, id);
        }
    }

    /// <summary>
    /// All clients increment Points so their copies agree; only the target's own client raises
    /// savePoints, which ShowWin adds to the stored score.
    /// </summary>
    [PunRPC]
    void SyncLikes(int id)
    {
        AudioManager.instance.PlaySound2D(fxCoin);
        GetPlayer(id).Points++;
        if (GetPlayer(id) == localPlayer)
        {
            localPlayer.savePoints++;
        }
    }

    #endregion

    #region Controller

    [PunRPC]
    public void StartCountdown(double startTimestamp)
    {
        this.startTimestamp = startTimestamp;
    }

    [PunRPC]
    public void SetTR(float timeRound)
    {
        startTimeRound = timeRound;
    }

    [PunRPC]
    public void SetTV(float timeVoit)
    {
        startTimeVoiting = timeVoit;
    }


    [PunRPC]
    public void SetState(int i)
    {
        if (i == 1)
        {
            state = LState.START;
        }

        if (i == 2)
        {
            state = LState.COUNTDOWN;
        }

        if (i == 3)
        {
            state = LState.FIGHT;
        }

        if (i == 4)
        {
            state = LState.VOITING;
        }

        if (i == 5)
        {
            state = LState.FINISHED;
        }
    }

    /// <summary>
    /// Closes the room and rebuilds the registry from every object tagged "Player", each one's
    /// "spawn" value choosing its plane, nameplate and position; a duplicate owner ID makes Add
    /// throw.
    /// </summary>
    public void StartFight()
    {
        PhotonNetwork.room.open = false;

        Finished = false;
        GameManager.singleton.tPlayerInRoom.gameObject.SetActive(false);

        GameManager.singleton.Timer.SetActive(true);

        GameManager.singleton.IventPanel.gameObject.SetActive(true);

        GameManager.singleton.ServerBTPanel.gameObject.SetActive(false);

        localPlayer.draw.SetTool(1);

        localPlayer.draw.Type = BrushType.Pen;

        localPlayer.draw.canPaint = true;

        AudioManager.instance.PlayMusic(MusicManager.singleton.mainTheme[Random.Range(0, MusicManager.singleton.mainTheme.Length)]);

        AllPlayer.Clear();

        GameObject[] objs = GameObject.FindGameObjectsWithTag("Player");

        gameTime = 0;

        int i = 0;

        foreach (GameObject p in objs)
        {
            Player pl = p.GetComponent<Player>();
            i = (int)pl.photonView.owner.CustomProperties["spawn"];

            Planes[i].SetActive(true);
            TextPlanes[i].text = pl.photonView.owner.NickName;

            pl.currentPosition = i;

            pl.Points = 0;

            AllPlayer.Add(pl.photonView.owner.ID, pl);

            pl.draw.EnablePlane(i);
        }


        int spawnPos = (int)localPlayer.photonView.owner.CustomProperties["spawn"];

        localPlayer.enabled = false;
        localPlayer.transform.position = spawnToGame[spawnPos].position;
        localPlayer.transform.rotation = spawnToGame[spawnPos].rotation;
        localPlayer.enabled = true;

        AudioManager.instance.PlaySound2D(fxStart);


    }

    /// <summary>
    /// Every entry of Planes needs a MeshCollider, which is disabled before the plane is hidden.
    /// </summary>
    public void StopFight()
    {
        foreach (var p in Planes)
        {
            p.GetComponent<MeshCollider>().enabled = false;
            p.SetActive(false);
        }

        foreach (var s in TextPlanes)
        {
            s.text = string.Empty;
        }

        foreach (var a in PlanesTexture)
        {
            a.material.mainTexture = null;
        }

        gameTime = 0;
    }

    #endregion

    #region DictionaryPlayers

    public static Player GetPlayer(int _playerID)
    {
        return AllPlayer[_playerID];
    }

    public static List<Player> GetAllPlayers()
    {
        return AllPlayer.Values.ToList();
    }
    #endregion

    #region CallBacks

    /// <summary>
    /// The new master shows the theme in green and gets the server panel; others show it in red.
    /// </summary>
    public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if (PhotonNetwork.isMasterClient)
        {
            GameManager.singleton.Theme.color = Color.green;
            GameManager.singleton.ServerBTPanel.gameObject.SetActive(true);
        }
        else
        {
            GameManager.singleton.Theme.color = Color.red;
        }
    }

    /// <summary>
    /// A join during START or COUNTDOWN sends everyone back to START, so the master restarts the
    /// countdown at full length for the new count; the room closes at twelve.
    /// </summary>
    public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        GameManager.singleton.tPlayerInRoom.text = Language.Get("INFPLAYERS") + ": " + PhotonNetwork.playerList.Length.ToString() + "/12";
        AudioManager.instance.PlaySound2D(fxDoor);


        if (state == LState.START || state == LState.COUNTDOWN)
        {
            if (PhotonNetwork.isMasterClient)
            {
                photonView.RPC("SetState", PhotonTargets.AllBuffered, 1);
            }

            state = LState.START;

            if (PhotonNetwork.playerList.Length >= 12)
            {
                PhotonNetwork.room.open = false;
            }
            else
            {
                PhotonNetwork.room.open = true;
            }
        }
    }

    /// <summary>
    /// The leaver is removed in every state, but only START and COUNTDOWN are reset; later
    /// GetPlayer calls with its ID throw.
    /// </summary>
    public void OnPhotonPlayerDisconnected(PhotonPlayer disconnetedPlayer)
    {
        AllPlayer.Remove(disconnetedPlayer.ID);

        GameManager.singleton.tPlayerInRoom.text = Language.Get("INFPLAYERS") + ": " + PhotonNetwork.playerList.Length.ToString() + "/12";

        if (state == LState.START || state == LState.COUNTDOWN)
        {
            if (PhotonNetwork.isMasterClient)
            {
                photonView.RPC("SetState", PhotonTargets.AllBuffered, 1);
            }

            state = LState.START;
            PhotonNetwork.room.open = true;
        }
    }
    #endregion

}

/// <summary>
/// Starts the connection to the game server for MenuManager.
/// </summary>
public class NetworkManager : MonoBehaviour
{
    public void Connect()
    {
        PhotonNetwork.ConnectUsingSettings(GameManager.singleton.Version);
    }
}
