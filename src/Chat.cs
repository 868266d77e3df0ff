/*
 * Relays chat text to every client through a Photon RPC and shows each received line as a
 * temporary UI entry. Input arrives through BTSend, BTSendEndEdit or PCChat, and each of them
 * skips empty text. SendChatMessage runs on every client, prefixes the sender and hands the line
 * to AddMessage.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Chat : Photon.MonoBehaviour
{

    public static Chat SystemChat;

    public GameObject prefabMSG;
    public InputField inputMSG;

    private List<Message> messages = new List<Message>();

    private string chatInput = string.Empty;

    private class Message
    {
        public string text;
        public PhotonPlayer player;
    }

    void Awake()
    {
        SystemChat = this;
    }

    /// <summary>
    /// Unlike the other two entry points, this one sends the text without cutting it to 50
    /// characters.
    /// </summary>
    public void BTSend(string msg)
    {
        if(msg != string.Empty)
        {
            photonView.RPC("SendChatMessage", PhotonTargets.All, msg);
            inputMSG.text = string.Empty;
        }
    }

    public void BTSendEndEdit(string msg)
    {
        if (msg != string.Empty)
        {
            string m = msg.Substring(0, Mathf.Min(50, msg.Length));
            photonView.RPC("SendChatMessage", PhotonTargets.All, m);
            inputMSG.text = string.Empty;
       }
    }

    /// <summary>
    /// Closes the keyboard chat and gives control back to the player even when the text is empty.
    /// The name-based Invoke reaches the parameterless PCChat below, which clears LevelManager's
    /// PCChat flag 0.25 s later.
    /// </summary>
    public void PCChat(string m)
    {
        if (m != string.Empty)
        {
            string mess = m.Substring(0, Mathf.Min(50, m.Length));
            photonView.RPC("SendChatMessage", PhotonTargets.All, mess);
            GameManager.singleton.KeyBoardChat.text = string.Empty;
        }
        GameManager.singleton.KeyBoardChat.DeactivateInputField();
        LevelManager.instance.localPlayer.canControll = true;
        Invoke("PCChat", 0.25f);
    }

    void PCChat()
    {
        LevelManager.instance.PCChat = false;
    }

    [PunRPC]
    void SendChatMessage(string text, PhotonMessageInfo info)
    {
        AddMessage("[" + info.sender + "] " + text, info.sender);
    }

    public void AddMessage(string text, PhotonPlayer player)
    {
        // Each line is parented here with its local layout kept, colored green if the local player
        // sent it, and destroyed after 13 seconds.
        GameObject go = (GameObject)Instantiate(prefabMSG);
        go.transform.SetParent(transform, false);
        go.transform.GetComponent<Text>().text = text;
        go.GetComponent<Text>().color = player == PhotonNetwork.player ? Color.green : Color.white;
        Destroy(go, 13);
    }
}
