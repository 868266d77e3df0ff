// Stands in for the Photon client library's PhotonView (PUN classic) on .NET for this project; not Photon's code.
using UnityEngine;

public class PhotonView : MonoBehaviour
{
    public int viewID;

    public int ownerId;

    public PhotonPlayer owner
    {
        get { return PhotonNetwork.FindPlayer(ownerId); }
    }

    public bool isMine
    {
        get
        {
            if (ownerId == 0)
            {
                return PhotonNetwork.room == null || PhotonNetwork.isMasterClient;
            }
            return ownerId == PhotonNetwork.player.ID;
        }
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, parameters);
    }
}
