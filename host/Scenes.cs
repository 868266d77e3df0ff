// The start program's scenes and prefabs, built in code as the engine's scene files would hold
// them: "Menu" (0), "Game" (1), "AfterGame" (2), and the player prefabs Player1..Player4.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Builds the three scenes and the four player prefabs in code. Register must run before any scene
/// is loaded. Scripts find every public Unity-object field filled: whatever a scene builder leaves
/// unset becomes a blank object named after the field, placed under the parent the layout strings
/// give it.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Canvas planes sit on layer 8, and the draw tools' mask is built from the same number as 1
    /// &lt;&lt; 8 = 256, so the tools' mask covers every canvas plane.
    /// </summary>
    const int CanvasLayer = 8;
    /// <summary>
    /// Used for both canvas dimensions, so canvases are square.
    /// </summary>
    const int CanvasSize = 48;

    /// <summary>Where GameManager's objects sit: "Parent:Child,Child;..." (others sit at the root).</summary>
    const string MenuLayout =
        "MenuPanel:PlayerName,scoreText,DiamondsTextM,tStart,tMyGallery;" +
        "NamePanel:menuPlayerName,tEnterName;" +
        "OptionsPanel:tVolume,Volume,tTouchTime,tSensSlider,tTouchSpeed,tSpeedSlider,languageText,EscButton,tExit;" +
        "EscButton:tExitToMenu;" +
        "LoadingScreen:tOnLoad;" +
        "EscWindowPanel:tDisconnect;" +
        "ShopPanel:skinName,buttonBuy,buttonSelect,tSelectSkin;" +
        "GalleryPanel:NameInGallery,ScoreInGallery,DiamondInGallery,ThemeGallery,DeleteImagePanel;" +
        "DeleteImagePanel:tDeleteImage;" +
        "ControllPanel:tControll,tMenu,tMovement,tChat,tDraw,tErase,tSMS;" +
        "LobbyPanel:RoomName,serverListContent;" +
        "GamePanel:tPlayerInRoom,infoPlayersInRoom,Theme,tTheme,MSG,Timer,ServerBTPanel,MinPlayerInfoPanel,IventPanel," +
        "ColorPanel,ClearPanel,KeyBoardChat,DiamondsText,BtOpt,BtChat,ScoreFinalPanel,DiamondFinalPanel;" +
        "Timer:TimerText;ServerBTPanel:tStartGameBT;MinPlayerInfoPanel:tInfoStart;IventPanel:iColorBT;ClearPanel:tBomb;" +
        "ScoreFinalPanel:scoreFinal;DiamondFinalPanel:diamondFinal;" +
        "TutorialPanel:tSelectColor,tSelectPen,tForStartPaint,tSelectErase,tForStartErase,tSelectBox,tForStartBox,tUndo,tFinishTutor,tSkip,tUname";

    /// <summary>
    /// These objects are switched off once every field is filled. ESCPanel has no entry in the
    /// layout, so it sits at the root.
    /// </summary>
    const string HiddenAtStart = "NamePanel,OptionsPanel,LoadingScreen,EscWindowPanel,ESCPanel,ShopPanel,GalleryPanel,DeleteImagePanel," +
        "ControllPanel,LobbyPanel,GamePanel,Timer,ServerBTPanel,MinPlayerInfoPanel,IventPanel,ColorPanel,ClearPanel,TutorialPanel," +
        "UIControll,ScoreFinalPanel,DiamondFinalPanel,buttonBuy";

    /// <summary>
    /// Scenes are added in the order that gives Menu index 0, Game 1 and AfterGame 2. Prefabs are
    /// stored under "Player1" to "Player4".
    /// </summary>
    public static void Register()
    {
        Engine.AddScene("Menu", BuildMenu);
        Engine.AddScene("Game", BuildGame);
        Engine.AddScene("AfterGame", BuildAfterGame);
        // Prefab number i gets skin index i - 1, so Player1 wears skin0.
        for (int i = 1; i <= 4; i++)
            PhotonNetwork.Prefabs["Player" + i] = BuildPlayerPrefab(i);
    }

    /// <summary>
    /// Sets the fixed values first, then builds the figures, the layout panels, blanks for every
    /// unset field and the hidden objects, and last the wiring that needs those objects to exist.
    /// </summary>
    static void BuildMenu()
    {
        GameObject root = new GameObject("GameManager");
        // Menu's view uses ID 1, Game's 2 and Chat's 3, so each scene object has its own view ID.
        root.AddComponent<PhotonView>().viewID = 1;
        GameManager gm = root.AddComponent<GameManager>();
        gm.Version = "1.0";
        gm.languageList = new[] { "ENGLISH", "РУССКИЙ" };
        gm.resetColor = Color.white;
        gm.CoinsGallery = new Image[12];
        // Four 4x4 textures named skin0 to skin3, the same names the player prefabs give their
        // skins. skinNameList, skinCost, skinOwne and skinKey line up with them by index.
        gm.skinList = Enumerable.Range(0, 4).Select(i => new Texture2D(4, 4) { name = "skin" + i }).ToArray();
        gm.skinNameList = new[] { "Classic", "Ninja", "Robot", "King" };
        gm.skinCost = new[] { 0, 5, 10, 20 };
        gm.skinOwne = new[] { 0, 1, 1, 1 };
        gm.skinKey = new[] { 100, 101, 102, 103 };

        // One object serves as both PlayerMenu and playerMenu.
        gm.PlayerMenu = gm.playerMenu = new GameObject("PlayerMenu", typeof(SkinnedMeshRenderer), typeof(Look));
        gm.PlayerMenu.transform.SetParent(root.transform, false);
        // Passing a canvas makes this a local, untagged player that paints with DrawLocal on the
        // tutorial canvas.
        GameObject tutor = BuildPlayer("PlayerTutor", 0, Canvas("TutorialCanvas", new Vector3(0, 0, 1)));
        tutor.SetActive(false);
        gm.PlayerTutor = tutor;

        Dictionary<string, Transform> places = new Dictionary<string, Transform>();
        Transform tutorialUI = new GameObject("TutorialUI").transform;
        // The tutorial panel and the control overlay go under their own root, TutorialUI, not
        // under GameManager.
        places["TutorialPanel"] = places["UIControll"] = tutorialUI;
        // Each group's parent is placed through places too, so group order matters. EscButton is
        // recorded as a child of OptionsPanel before its own group runs, which puts tExitToMenu
        // under EscButton under OptionsPanel. Timer ends up under GamePanel the same way.
        foreach (string group in MenuLayout.Split(';'))
        {
            string[] parts = group.Split(':');
            Transform panel = Blank(gm, parts[0], root.transform, places).transform;
            foreach (string child in parts[1].Split(','))
                places[child] = panel;
        }
        // The twelve gallery coins are filled under GalleryPanel first and then disabled. The
        // generic loop below skips them because they are already set.
        foreach (Image coin in Fill(gm, "CoinsGallery", gm.GalleryPanel).Cast<Image>())
            coin.enabled = false;
        // Fills every remaining unset field, using its layout parent when it has one and the
        // GameManager root otherwise.
        foreach (FieldInfo f in Fields(gm))
        {
            Transform parent;
            Fill(gm, f.Name, places.TryGetValue(f.Name, out parent) ? parent : root.transform);
        }
        // Blank finds these already filled and hands back their game objects, creating one only if
        // a name still has no object.
        foreach (string name in HiddenAtStart.Split(','))
            Blank(gm, name, root.transform, places).SetActive(false);
        gm.MenuPanel.gameObject.SetActive(true);
        // Gives buttonBuy a child Text.
        new GameObject("Text", typeof(RectTransform), typeof(Text)).transform.SetParent(gm.buttonBuy.transform, false);
        gm.ScoreFinalPanel.gameObject.AddComponent<AutoDisable>();
        gm.DiamondFinalPanel.gameObject.AddComponent<AutoDisable>();
        // The skip button lives under TutorialPanel and takes tSkip as its child. Clicking it
        // returns to MenuPanel, shows the menu figures and buttons, and hides the tutorial ones.
        Button skip = new GameObject("SkipButton", typeof(RectTransform)).AddComponent<Button>();
        skip.transform.SetParent(gm.TutorialPanel, false);
        gm.tSkip.transform.SetParent(skip.transform, false);
        skip.onClick.AddListener(() =>
        {
            gm.ChangeTo(gm.MenuPanel);
            foreach (GameObject on in new[] { gm.CamMenu, gm.PlayerMenu, gm.infoPlayersInRoom, gm.BtOpt, gm.BtChat })
                on.SetActive(true);
            foreach (GameObject off in new[] { gm.PlayerTutor, gm.UIControll, gm.TutorialPanel.gameObject })
                off.SetActive(false);
        });

        GameObject gallery = new GameObject("GalleryPlane", typeof(MeshRenderer));
        gallery.GetComponent<MeshRenderer>().enabled = false;
        gallery.AddComponent<GalleryIdentity>();
        gm.PanelGallery = gallery.GetComponent<MeshRenderer>();

        MusicManager music = new GameObject("MusicManager").AddComponent<MusicManager>();
        // Two empty slots per array let FillAll put blank clips in them, so MusicManager.Start
        // finds a clip at menuTheme[0].
        music.menuTheme = new AudioClip[2];
        music.mainTheme = new AudioClip[2];
        FillAll(music);
        FillAll(new GameObject("AudioManager").AddComponent<AudioManager>());
        FillAll(new GameObject("MenuManager").AddComponent<MenuManager>());
    }

    /// <summary>
    /// Builds twelve game canvases and four lobby canvases, with a spawn point for each game canvas
    /// and twelve lobby spawn points.
    /// </summary>
    static void BuildGame()
    {
        GameObject root = new GameObject("LevelManager");
        root.AddComponent<PhotonView>().viewID = 2;
        LevelManager lm = root.AddComponent<LevelManager>();
        lm.spawnToGame = new Transform[12];
        lm.spawnToLobby = new Transform[12];
        lm.Planes = new GameObject[12];
        lm.PlanesTexture = new MeshRenderer[12];
        lm.TextPlanes = new Text[12];
        lm.LobbyPlanes = new GameObject[4];
        lm.LobbyPlanesText = new Text[4];
        for (int i = 0; i < 12; i++)
        {
            // Game canvases stand 5 units apart at z = 20, and each spawn stands one unit in
            // front. For i = 3 the canvas is at (15, 0, 20) and the spawn at (15, 0, 19).
            lm.Planes[i] = Canvas("Plane" + i, new Vector3(i * 5, 0, 20));
            lm.Planes[i].GetComponent<MeshCollider>().enabled = false;
            lm.Planes[i].SetActive(false);
            lm.PlanesTexture[i] = lm.Planes[i].GetComponent<MeshRenderer>();
            // Passing only = i fills just element i of TextPlanes, so each label, such as
            // TextPlanes3, sits under its own plane.
            lm.TextPlanes[i] = Fill(lm, "TextPlanes", lm.Planes[i].transform, i)[0] as Text;
            lm.spawnToGame[i] = new GameObject("spawnToGame" + i).transform;
            lm.spawnToGame[i].position = new Vector3(i * 5, 0, 19);
            lm.spawnToLobby[i] = new GameObject("spawnToLobby" + i).transform;
            // Lobby spawns form rows of four: x = -2.25 + (i % 4) * 1.5 and z = -2 * (i / 4). For
            // i = 5, x = -0.75 and z = -2.
            lm.spawnToLobby[i].position = new Vector3(-2.25f + i % 4 * 1.5f, 0, -2 * (i / 4));
        }
        for (int i = 0; i < 4; i++)
        {
            // Lobby canvases sit at x = -2.25, -0.75, 0.75 and 2.25, the same columns as the lobby
            // spawns, at z = 2.
            float x = -2.25f + i * 1.5f;
            lm.LobbyPlanes[i] = Canvas("LobbyPlane" + i, new Vector3(x, 0, 2));
            lm.LobbyPlanes[i].AddComponent<VoitPlane>();
            lm.LobbyPlanes[i].SetActive(false);
            lm.LobbyPlanesText[i] = Fill(lm, "LobbyPlanesText", lm.LobbyPlanes[i].transform, i)[0] as Text;
        }
        // Runs after the arrays are built, so the elements set above stay and every other field
        // gets a blank.
        FillAll(lm);
        // FillAll created the winner parts at the root, and here they move under WinnerPanel.
        lm.WinnerPlane.transform.SetParent(lm.WinnerPanel.transform, false);
        lm.WinnerPlane.AddComponent<MeshRenderer>();
        lm.WinnerPlane.AddComponent<VoitPlane>();
        lm.WinnerText.transform.SetParent(lm.WinnerPanel.transform, false);
        lm.WinnerLOGO.transform.SetParent(lm.WinnerPanel.transform, false);

        GameObject chat = new GameObject("Chat");
        chat.AddComponent<PhotonView>().viewID = 3;
        Chat c = chat.AddComponent<Chat>();
        // Set before FillAll, so the message template is kept rather than replaced by a blank.
        c.prefabMSG = new GameObject("Message", typeof(RectTransform), typeof(Text));
        FillAll(c);
    }

    static void BuildAfterGame()
    {
        GameObject gallery = new GameObject("GalleryPlane", typeof(MeshRenderer));
        gallery.GetComponent<MeshRenderer>().enabled = false;
        gallery.AddComponent<GalleryIdentity>();
    }

    /// <summary>
    /// The prefab is kept across scene loads.
    /// </summary>
    static GameObject BuildPlayerPrefab(int number)
    {
        GameObject prefab = BuildPlayer("Player" + number, number - 1, null);
        Object.DontDestroyOnLoad(prefab);
        return prefab;
    }

    /// <summary>A first-person player: PhotonView, Player, its canvas tool (Draw online; DrawLocal on the tutorial canvas), child 0 the head with the camera and the tools.</summary>
    static GameObject BuildPlayer(string name, int skin, GameObject tutorialCanvas)
    {
        bool online = tutorialCanvas == null;
        GameObject root = new GameObject(name);
        root.SetActive(false);
        // Only online players get the "Player" tag, and the tutorial figure keeps its default tag.
        root.tag = online ? "Player" : root.tag;
        // The head must be child 0, because Player.Update turns transform.GetChild(0) as the
        // camera.
        GameObject head = new GameObject("Head", typeof(Camera), typeof(Animator));
        head.transform.SetParent(root.transform, false);
        PhotonView view = root.AddComponent<PhotonView>();
        Player player = root.AddComponent<Player>();
        root.AddComponent<Animator>();
        // Each skin texture carries the name of a skinList entry, so skins can be matched by name.
        root.AddComponent<SkinnedMeshRenderer>().material.mainTexture = new Texture2D(4, 4) { name = "skin" + skin };
        GameObject[] tools = new GameObject[8];
        for (int i = 0; i < tools.Length; i++)
        {
            tools[i] = new GameObject("Tool" + i, typeof(Animator));
            tools[i].transform.SetParent(head.transform, false);
            // Only Tool0 starts active, and it is also the hand whose Animator becomes anim_hand.
            tools[i].SetActive(i == 0);
        }
        GameObject coin = new GameObject("moneta");
        coin.transform.SetParent(head.transform, false);
        coin.SetActive(false);
        if (online)
        {
            Draw draw = root.AddComponent<Draw>();
            player.draw = draw;
            draw.p = player;
            draw.pview = view;
            SetupCanvasTool(draw, head, tools, coin);
        }
        else
        {
            DrawLocal draw = root.AddComponent<DrawLocal>();
            draw.p = player;
            draw.Plane = tutorialCanvas;
            SetupCanvasTool(draw, head, tools, coin);
        }
        return root;
    }

    /// <summary>
    /// Writes the draw tool's settings by public field name, so Draw and DrawLocal share one setup.
    /// </summary>
    static void SetupCanvasTool(MonoBehaviour draw, GameObject head, GameObject[] tools, GameObject coin)
    {
        Set(draw, "DrawCam", head.GetComponent<Camera>());
        Set(draw, "anim_hand", tools[0].GetComponent<Animator>());
        Set(draw, "animBody", draw.GetComponent<Animator>());
        Set(draw, "lmask", (LayerMask)(1 << CanvasLayer));
        Set(draw, "sizeX", CanvasSize);
        Set(draw, "sizeY", CanvasSize);
        Set(draw, "Tool_Size", 2);
        Set(draw, "color", Color.black);
        Set(draw, "Tool_Objects", tools);
        Set(draw, "moneta", coin);
        // FillAll fills every remaining object field. textureNew is then set back to null so it
        // starts unset rather than holding a blank 4x4 texture.
        FillAll(draw);
        Set(draw, "textureNew", null);
    }

    static GameObject Canvas(string name, Vector3 position)
    {
        // Canvases carry a collider, a "Plane" tag and the canvas layer.
        GameObject plane = new GameObject(name, typeof(MeshRenderer), typeof(MeshCollider));
        plane.tag = "Plane";
        plane.layer = CanvasLayer;
        plane.transform.position = position;
        return plane;
    }

    static void Set(object target, string field, object value)
    {
        // Finds public instance fields only.
        target.GetType().GetField(field).SetValue(target, value);
    }

    static IEnumerable<FieldInfo> Fields(object c)
    {
        // Takes public instance fields declared on the exact type, whose type or element type is a
        // Unity object, leaving out Player. Inherited fields are not returned, so FillAll does not
        // touch them.
        return c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
            .Where(f => typeof(Object).IsAssignableFrom(f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType) && f.FieldType != typeof(Player));
    }

    static void FillAll(Component c)
    {
        foreach (FieldInfo f in Fields(c))
            Fill(c, f.Name, c.transform);
    }

    /// <summary>The blank object behind a field (made when unset), under its place in the layout.</summary>
    static GameObject Blank(Component c, string field, Transform root, Dictionary<string, Transform> places)
    {
        Transform parent;
        if (!places.TryGetValue(field, out parent))
            parent = root;
        // Fill's first element is the object itself, or the first element for an array field.
        Object o = (Object)Fill(c, field, parent)[0];
        // Component fields give the game object they sit on.
        return o as GameObject ?? ((Component)o).gameObject;
    }

    /// <summary>Fills an unset field (each unset element of an array) with a blank object of its type: missing art is a blank placeholder.</summary>
    static object[] Fill(Component c, string field, Transform parent, int only = -1)
    {
        FieldInfo f = c.GetType().GetField(field);
        Type type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
        // A single field is wrapped in a one-element array so one loop serves both cases.
        Array values = f.FieldType.IsArray ? (Array)f.GetValue(c) : new[] { f.GetValue(c) };
        for (int i = 0; i < values.Length; i++)
        {
            // Elements that are already set are kept, and so are those other than only when only
            // is 0 or more.
            if ((only >= 0 && i != only) || (Object)values.GetValue(i) != null)
                continue;
            // Array elements get their index as a suffix, as in "Plane3" or "CoinsGallery0", as
            // long as the array holds more than one element.
            string name = values.Length > 1 ? field + i : field;
            values.SetValue(Blank(type, name, parent), i);
        }
        // A single field is written back here. Array elements were set inside the array the field
        // already holds.
        if (!f.FieldType.IsArray)
            f.SetValue(c, values.GetValue(0));
        // With only given, the result holds just that element.
        return only >= 0 ? new[] { values.GetValue(only) } : values.Cast<object>().ToArray();
    }

    static object Blank(Type type, string name, Transform parent)
    {
        // Textures and clips are plain assets and get no game object.
        if (type == typeof(Texture2D))
            return new Texture2D(4, 4) { name = name };
        if (type == typeof(AudioClip))
            return new AudioClip { name = name };
        // UI types get a RectTransform from the start so they can sit in a layout.
        bool ui = typeof(RectTransform).IsAssignableFrom(type) || type.Namespace == "UnityEngine.UI";
        GameObject go = new GameObject(name, ui ? new[] { typeof(RectTransform) } : new Type[0]);
        go.transform.SetParent(parent, false);
        if (type == typeof(GameObject))
            return go;
        if (typeof(Transform).IsAssignableFrom(type))
            return go.transform;
        // Any other component type is added to the new object and returned.
        return go.AddComponent(type);
    }
}
