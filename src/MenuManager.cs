/*
 * Play shows a loading background, loads scene 1 and sends "Connect" to the NM object; while
 * Loading is set, Update shows Photon's detailed connection state.
 */
using UnityEngine;

public class MenuManager : MonoBehaviour {





    public GameObject LoadingBackground;
    public bool Loading = false;
    public UnityEngine.UI.Text LoadingText;
    public NetworkManager NM;

	// Use this for initialization
	void Start () 
    {

       
	}
	
	// Update is called once per frame
	void Update () 
    {
        
        if(Loading)
        {
            LoadingText.text = PhotonNetwork.connectionStateDetailed.ToString();
        }
	}

    void Play()
    {
        LoadingBackground.SetActive(true);

        Loading = true;

        Application.LoadLevel(1);

        NM.SendMessage("Connect");
    }
}
