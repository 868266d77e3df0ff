using UnityEngine;

/// <summary>
/// A picture shown for voting: id is its painter's actor number, p its painter.
/// </summary>
public class VoitPlane : MonoBehaviour
{
    public int id;
    public Player p;

    public void Vote()
    {
        LevelManager.instance.AddVote(id);
    }
}
