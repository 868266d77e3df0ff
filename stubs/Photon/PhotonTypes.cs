// Stands in for the Photon client library (PUN classic) on .NET for this project; not Photon's code.
// The small types: players, targets, room, options, the connection state, the Hashtable and the behaviours.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    internal string nickName;

    internal PhotonPlayer(int id, string nickName, Hashtable customProperties)
    {
        ID = id;
        this.nickName = nickName;
        CustomProperties = customProperties;
    }

    public int ID { get; internal set; }

    public string NickName
    {
        get { return nickName; }
        set
        {
            nickName = value;
            if (this == PhotonNetwork.player && PhotonNetwork.room != null)
            {
                PhotonNetwork.Send("nick", value);
            }
        }
    }

    public Hashtable CustomProperties { get; private set; }

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        Merge(propertiesToSet);
        if (PhotonNetwork.room != null)
        {
            PhotonNetwork.Send("props", ID, propertiesToSet);
        }
    }

    internal void Merge(Hashtable properties)
    {
        foreach (KeyValuePair<object, object> entry in properties)
        {
            CustomProperties[entry.Key] = entry.Value;
        }
    }

    public override string ToString()
    {
        return nickName;
    }
}

public enum PhotonTargets
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    OthersBuffered
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public struct PhotonMessageInfo
{
    public PhotonPlayer sender;
}

public class RoomOptions
{
    public byte MaxPlayers;
}

public class TypedLobby
{
}

public enum PhotonLogLevel
{
    ErrorsOnly,
    Informational,
    Full
}

public class Room
{
    internal bool isOpen;

    internal Room(string name, bool open)
    {
        this.name = name;
        isOpen = open;
    }

    public string name { get; private set; }

    public bool open
    {
        get { return isOpen; }
        set
        {
            isOpen = value;
            PhotonNetwork.Send("open", value);
        }
    }
}

public enum ClientState
{
    PeerCreated,
    ConnectingToMasterserver,
    ConnectedToMaster,
    JoinedLobby,
    Joining,
    Joined,
    Disconnected
}

public class NetworkingPeer
{
    public string CloudRegion
    {
        get { return "local"; }
    }
}

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }
            set { base[key] = value; }
        }
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView
        {
            get { return GetComponent<PhotonView>(); }
        }
    }

    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster()
        {
        }

        public virtual void OnJoinedLobby()
        {
        }

        public virtual void OnFailedToConnectToPhoton()
        {
        }

        public virtual void OnDisconnectedFromPhoton()
        {
        }

        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg)
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
        }

        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
        }

        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient)
        {
        }

        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
        {
        }
    }
}
