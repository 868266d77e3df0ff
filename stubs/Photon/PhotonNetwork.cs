// Stands in for the Photon client library's PhotonNetwork (PUN classic) on .NET for this project;
// not Photon's code. It talks to the game-server stand-in (stubs/Server.cs) over TCP, see Wire.cs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ExitGames.Client.Photon;
using PhotonStandIn;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class PhotonNetwork
{
    public static PhotonLogLevel logLevel = PhotonLogLevel.ErrorsOnly;
    public static bool autoJoinLobby = true;
    /// <summary>
    /// Nothing in this stub reads automaticallySyncScene, so LoadLevel loads the level on this
    /// client only; in PUN, with this set, the master client's LoadLevel also makes the other
    /// clients load the same level.
    /// </summary>
    public static bool automaticallySyncScene;
    public static int unreliableCommandsLimit = 20;
    public static float BackgroundTimeout = 60f;
    public static bool isMessageQueueRunning = true;
    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    // Stand-in only: the prefabs Instantiate clones, by name, filled by the start program (inactive objects).
    public static Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

    private static readonly PhotonPlayer localPlayer = new PhotonPlayer(-1, string.Empty, new Hashtable());
    private static readonly SortedDictionary<int, PhotonPlayer> players = new SortedDictionary<int, PhotonPlayer>();
    private static readonly List<KeyValuePair<int, GameObject>> instantiated = new List<KeyValuePair<int, GameObject>>();
    private static readonly ConcurrentQueue<KeyValuePair<TcpClient, object[]>> incoming = new ConcurrentQueue<KeyValuePair<TcpClient, object[]>>();
    private static readonly Stopwatch clock = Stopwatch.StartNew();
    private static double timeOffset;
    private static TcpClient connection;
    private static string version;
    private static int lastViewNumber;
    private static bool loadingLevel;
    private static bool levelJustLoaded;

    static PhotonNetwork()
    {
        Engine.PreUpdate += Pump;
        Engine.LevelLoaded += LevelLoaded;
    }

    public static PhotonPlayer player
    {
        get { return localPlayer; }
    }

    public static PhotonPlayer[] playerList
    {
        get { return players.Values.ToArray(); }
    }

    public static bool connected { get; private set; }

    public static ClientState connectionStateDetailed { get; private set; }

    public static Room room { get; private set; }

    public static bool isMasterClient
    {
        get { return room != null && players.Keys.First() == localPlayer.ID; }
    }

    public static double time
    {
        get { return clock.Elapsed.TotalSeconds + timeOffset; }
    }

    /// <summary>
    /// The server address comes from the PHOTON_SERVER environment variable as host:port,
    /// defaulting to localhost:5055, and the link is plain TCP; PUN takes its address and protocol
    /// from its PhotonServerSettings asset instead.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connection != null)
        {
            Debug.LogWarning("ConnectUsingSettings: already connected or connecting.");
            return false;
        }
        version = gameVersion;
        isMessageQueueRunning = true;
        connectionStateDetailed = ClientState.ConnectingToMasterserver;
        string address = Environment.GetEnvironmentVariable("PHOTON_SERVER");
        if (string.IsNullOrEmpty(address))
        {
            address = "localhost:5055";
        }
        int colon = address.LastIndexOf(':');
        TcpClient tcp = new TcpClient();
        connection = tcp;
        try
        {
            tcp.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
        }
        catch (SocketException)
        {
            tcp.Close();
            incoming.Enqueue(new KeyValuePair<TcpClient, object[]>(tcp, new object[] { "connectfailed" }));
            return true;
        }
        tcp.NoDelay = true;
        Thread reader = new Thread(() => Receive(tcp));
        reader.IsBackground = true;
        reader.Start();
        return true;
    }

    /// <summary>
    /// Sends the request in any state and always returns true; PUN logs an error and returns false
    /// when the client is not yet on the master server and ready.
    /// </summary>
    public static bool JoinRandomRoom()
    {
        connectionStateDetailed = ClientState.Joining;
        Send("joinrandom", version, localPlayer.NickName, localPlayer.CustomProperties);
        return true;
    }

    /// <summary>
    /// roomName and typedLobby are ignored and only MaxPlayers is read from roomOptions, so a null
    /// roomOptions throws here, while PUN accepts null by using default options and gives the room
    /// the name passed.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        connectionStateDetailed = ClientState.Joining;
        Send("create", version, (int)roomOptions.MaxPlayers, localPlayer.NickName, localPlayer.CustomProperties);
        return true;
    }

    public static void LoadLevel(string levelName)
    {
        isMessageQueueRunning = false;
        loadingLevel = true;
        Application.LoadLevel(levelName);
    }

    /// <summary>
    /// OnDisconnectedFromPhoton is called before Disconnect returns; in PUN that callback comes
    /// later, once the connection has closed.
    /// </summary>
    public static void Disconnect()
    {
        if (connection == null)
        {
            return;
        }
        connection.Close();
        connection = null;
        connected = false;
        connectionStateDetailed = ClientState.Disconnected;
        room = null;
        players.Clear();
        localPlayer.ID = -1;
        foreach (KeyValuePair<int, GameObject> entry in instantiated)
        {
            if (entry.Value != null)
            {
                UnityEngine.Object.Destroy(entry.Value);
            }
        }
        instantiated.Clear();
        Callback("OnDisconnectedFromPhoton");
    }

    /// <summary>
    /// The prefab comes from the Prefabs dictionary, not from a Resources folder as in PUN, and
    /// group is ignored.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
    {
        if (room == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate(" + prefabName + ") needs a room.");
            return null;
        }
        GameObject clone = Clone(prefabName, position, rotation);
        if (clone == null)
        {
            return null;
        }
        PhotonView[] views = clone.GetComponentsInChildren<PhotonView>(true);
        object[] ids = new object[views.Length];
        for (int i = 0; i < views.Length; i++)
        {
            lastViewNumber++;
            ids[i] = localPlayer.ID * 1000 + lastViewNumber;
        }
        Send("inst", prefabName, position.x, position.y, position.z, rotation.x, rotation.y, rotation.z, rotation.w, ids);
        Activate(clone, views, localPlayer.ID, ids);
        return clone;
    }

    internal static PhotonPlayer FindPlayer(int id)
    {
        PhotonPlayer found;
        players.TryGetValue(id, out found);
        return found;
    }

    internal static void Send(params object[] message)
    {
        if (connection == null)
        {
            return;
        }
        byte[] data = Wire.Pack(message);
        try
        {
            connection.GetStream().Write(data, 0, data.Length);
        }
        catch (IOException e)
        {
            Debug.LogError("Photon stand-in: sending failed: " + e.Message);
        }
    }

    internal static void RPC(PhotonView view, string methodName, PhotonTargets target, object[] parameters)
    {
        if (room == null)
        {
            Debug.LogError("PhotonView.RPC(" + methodName + ") needs a room; not sent.");
            return;
        }
        object[] args = new object[parameters.Length];
        for (int i = 0; i < args.Length; i++)
        {
            args[i] = parameters[i] is Enum ? Convert.ToInt32(parameters[i]) : parameters[i];
        }
        Send("rpc", (int)target, view.viewID, methodName, args);
        if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered)
        {
            ExecuteRpc(view, methodName, args, localPlayer);
        }
    }

    private static void Receive(TcpClient tcp)
    {
        try
        {
            NetworkStream stream = tcp.GetStream();
            while (true)
            {
                object[] message = Wire.Read(stream);
                if ((string)message[0] == "welcome")
                {
                    timeOffset = (double)message[1] - clock.Elapsed.TotalSeconds;
                }
                incoming.Enqueue(new KeyValuePair<TcpClient, object[]>(tcp, message));
            }
        }
        catch (Exception)
        {
            incoming.Enqueue(new KeyValuePair<TcpClient, object[]>(tcp, null));
        }
    }

    private static void LevelLoaded()
    {
        if (loadingLevel)
        {
            loadingLevel = false;
            isMessageQueueRunning = true;
            levelJustLoaded = true;
        }
    }

    private static void Pump()
    {
        // As in the engine, where messages are dispatched during Update, the new level's Start methods run first.
        if (levelJustLoaded)
        {
            levelJustLoaded = false;
            return;
        }
        KeyValuePair<TcpClient, object[]> item;
        while (isMessageQueueRunning && incoming.TryDequeue(out item))
        {
            if (item.Key != connection)
            {
                continue;
            }
            try
            {
                Handle(item.Value);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    private static void Handle(object[] m)
    {
        if (m == null)
        {
            Disconnect();
            return;
        }
        switch ((string)m[0])
        {
            case "connectfailed":
                connection = null;
                connectionStateDetailed = ClientState.Disconnected;
                Callback("OnFailedToConnectToPhoton");
                Callback("OnDisconnectedFromPhoton");
                break;
            case "welcome":
                connected = true;
                connectionStateDetailed = ClientState.ConnectedToMaster;
                Callback("OnConnectedToMaster");
                break;
            case "joined":
                room = new Room();
                localPlayer.ID = (int)m[1];
                players.Clear();
                foreach (object entry in (object[])m[2])
                {
                    object[] p = (object[])entry;
                    int id = (int)p[0];
                    players[id] = id == localPlayer.ID ? localPlayer : new PhotonPlayer(id, (string)p[1], (Hashtable)p[2]);
                }
                connectionStateDetailed = ClientState.Joined;
                Callback("OnJoinedRoom");
                break;
            case "joinfailed":
                connectionStateDetailed = ClientState.ConnectedToMaster;
                Callback("OnPhotonRandomJoinFailed", (object)new object[] { m[1], m[2] });
                break;
            case "enter":
                PhotonPlayer newPlayer = new PhotonPlayer((int)m[1], (string)m[2], (Hashtable)m[3]);
                players[newPlayer.ID] = newPlayer;
                Callback("OnPhotonPlayerConnected", newPlayer);
                break;
            case "left":
                Left((int)m[1]);
                break;
            case "rpc":
                ReceiveRpc(FindPlayer((int)m[1]), (int)m[3], (string)m[4], (object[])m[5]);
                break;
            case "inst":
                GameObject clone = Clone((string)m[2], new Vector3((float)m[3], (float)m[4], (float)m[5]), new Quaternion((float)m[6], (float)m[7], (float)m[8], (float)m[9]));
                if (clone != null)
                {
                    Activate(clone, clone.GetComponentsInChildren<PhotonView>(true), (int)m[1], (object[])m[10]);
                }
                break;
            case "props":
                PhotonPlayer target = FindPlayer((int)m[2]);
                Hashtable properties = (Hashtable)m[3];
                if ((int)m[1] != localPlayer.ID)
                {
                    target.Merge(properties);
                }
                Callback("OnPhotonPlayerPropertiesChanged", (object)new object[] { target, properties });
                break;
        }
    }

    private static void Left(int actor)
    {
        PhotonPlayer leaver = FindPlayer(actor);
        bool wasMaster = players.Keys.First() == actor;
        players.Remove(actor);
        for (int i = instantiated.Count - 1; i >= 0; i--)
        {
            if (instantiated[i].Key == actor)
            {
                UnityEngine.Object.Destroy(instantiated[i].Value);
                instantiated.RemoveAt(i);
            }
        }
        Callback("OnPhotonPlayerDisconnected", leaver);
        if (wasMaster)
        {
            Callback("OnMasterClientSwitched", players.Values.First());
        }
    }

    private static GameObject Clone(string prefabName, Vector3 position, Quaternion rotation)
    {
        GameObject prefab;
        if (!Prefabs.TryGetValue(prefabName, out prefab))
        {
            Debug.LogError("PhotonNetwork.Instantiate: no prefab named " + prefabName);
            return null;
        }
        GameObject clone = (GameObject)UnityEngine.Object.Instantiate(prefab);
        clone.transform.position = position;
        clone.transform.rotation = rotation;
        return clone;
    }

    private static void Activate(GameObject clone, PhotonView[] views, int actor, object[] ids)
    {
        for (int i = 0; i < views.Length; i++)
        {
            views[i].ownerId = actor;
            views[i].viewID = (int)ids[i];
        }
        instantiated.Add(new KeyValuePair<int, GameObject>(actor, clone));
        clone.SetActive(true);
    }

    private static void ReceiveRpc(PhotonPlayer sender, int viewId, string methodName, object[] args)
    {
        foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>())
        {
            if (view.viewID == viewId)
            {
                ExecuteRpc(view, methodName, args, sender);
                return;
            }
        }
        Debug.LogError("RPC " + methodName + ": no PhotonView with viewID " + viewId);
    }

    private static void ExecuteRpc(PhotonView view, string methodName, object[] args, PhotonPlayer sender)
    {
        bool found = false;
        foreach (UnityEngine.MonoBehaviour behaviour in view.gameObject.GetComponents<UnityEngine.MonoBehaviour>())
        {
            MethodInfo method = FindMethod(behaviour.GetType(), methodName, args.Length, true);
            if (method == null)
            {
                continue;
            }
            found = true;
            ParameterInfo[] parameters = method.GetParameters();
            object[] call = new object[parameters.Length];
            for (int i = 0; i < args.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                call[i] = type.IsEnum && args[i] is int ? Enum.ToObject(type, args[i]) : args[i];
            }
            if (parameters.Length > args.Length)
            {
                call[args.Length] = new PhotonMessageInfo { sender = sender };
            }
            Invoke(behaviour, method, call);
        }
        if (!found)
        {
            Debug.LogError("RPC " + methodName + " with " + args.Length + " arguments: no [PunRPC] method on PhotonView " + view.viewID);
        }
    }

    private static void Callback(string name, params object[] args)
    {
        foreach (UnityEngine.MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
        {
            if (behaviour == null)
            {
                continue;
            }
            MethodInfo method = FindMethod(behaviour.GetType(), name, args.Length, false);
            if (method != null)
            {
                Invoke(behaviour, method, method.GetParameters().Length == 0 ? null : args);
            }
        }
    }

    // The most derived method of that name taking the arguments (for an RPC, optionally followed by a
    // PhotonMessageInfo; for a callback, optionally none), private ones and those of base types included.
    private static MethodInfo FindMethod(Type type, string name, int argCount, bool rpc)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (method.Name != name || (rpc && !method.IsDefined(typeof(PunRPC), true)))
                {
                    continue;
                }
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length == argCount)
                {
                    return method;
                }
                if (rpc && parameters.Length == argCount + 1 && parameters[argCount].ParameterType == typeof(PhotonMessageInfo))
                {
                    return method;
                }
                if (!rpc && parameters.Length == 0)
                {
                    return method;
                }
            }
        }
        return null;
    }

    private static void Invoke(UnityEngine.MonoBehaviour behaviour, MethodInfo method, object[] args)
    {
        try
        {
            method.Invoke(behaviour, args);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogError(e.InnerException);
        }
        catch (ArgumentException e)
        {
            Debug.LogError(method.DeclaringType + "." + method.Name + ": " + e.Message);
        }
    }
}
