using System;
using UnityEngine;

/// <summary>
/// A player in a room: its canvas (draw), the votes of the current set (Points) and of the round
/// (savePoints). The own player turns with the mouse while canControll; child 0 is the head with
/// the camera. Sorting puts the most Points first.
/// </summary>
public class Player : Photon.MonoBehaviour, IComparable<Player>
{
    public Draw draw;
    public int Points;
    public int savePoints;
    public int currentPosition;
    public bool canControll = true;
    public MouseLook mouseLook = new MouseLook();

    void Start()
    {
        mouseLook.XSensitivity = GameManager.singleton.tSpeedi;
        mouseLook.YSensitivity = GameManager.singleton.tSpeedi;
    }

    void Update()
    {
        if (photonView.isMine && canControll)
        {
            mouseLook.LookRotation(transform, transform.GetChild(0));
        }
    }

    public int CompareTo(Player other)
    {
        return other.Points.CompareTo(Points);
    }
}
