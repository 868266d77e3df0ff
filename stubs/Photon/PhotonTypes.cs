// Stands in for the Photon client library (PUN classic) on .NET for this project; not Photon's code.
// The small types: players, targets, room, options, the connection state, the Hashtable and the behaviours.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    internal PhotonPlayer(int id, string nickName, Hashtable customProperties)
    {
        ID = id;
        NickName = nickName;
        CustomProperties = customProperties;
    }

    public int ID { get; internal set; }

    public string NickName { get; set; }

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

    /// <summary>
    /// Gives the nickname only; PUN's PhotonPlayer.ToString also shows the actor number.
    /// </summary>
    public override string ToString()
    {
        return NickName;
    }
}

/// <summary>
/// PUN has more targets, so AllBuffered is 2 here rather than its PUN value.
/// </summary>
public enum PhotonTargets
{
    All,
    Others,
    AllBuffered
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
    ErrorsOnly
}

public class Room
{
    /// <summary>
    /// Write-only and kept by the server; PUN's Room.open can also be read.
    /// </summary>
    public bool open
    {
        set { PhotonNetwork.Send("open", value); }
    }
}

public enum ClientState
{
    PeerCreated,
    ConnectingToMasterserver,
    ConnectedToMaster,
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

        public virtual void OnDisconnectedFromPhoton()
        {
        }

        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg)
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
        }

        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
        {
        }
    }
}
