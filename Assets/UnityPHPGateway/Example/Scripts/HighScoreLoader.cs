/*
 * Fetches a score table from the server through the gateway and shows it in a scrolling window.
 * The Load Score button hides any open window and calls LoadScore on ScoreTable with the sort
 * toggle as its parameter. OnLoadScore accepts the reply only when it is a Dictionary<int,
 * ScoreLine>, stores it and opens the window, which ShowScore fills with one row per entry. Start
 * must run first so the gateway is initialised before the button can call it.
 */
using System.Collections.Generic;
using ULIB;
using UnityEngine;

public class HighScoreLoader : MonoBehaviour
{

    public string ServerUrl = string.Empty;
    public string GatewayPath = "/ulib/";
    public string GatewayName = "gateway.php";
    /// <summary>
    /// Copied to Gateway.SESSIONID in Start, but only outside the web player.
    /// </summary>
    public string SESSIONID = "ONLYFORDEBUG";

    public GUISkin skin;

    private Dictionary<int,ScoreLine> _scoreList = new Dictionary<int, ScoreLine>();

    string message = string.Empty;

    /// <summary>
    /// Centred horizontally with its top at mid-screen; on a 1024x768 screen it starts at (362,
    /// 384).
    /// </summary>
    private Rect _winRect = new Rect(Screen.width * 0.5f - 150f, Screen.height * 0.5f, 300, 256);

    private bool _winShow = false;

    private Vector2 scrollPos;

    private bool sortByScore = true;

    // Use this for initialization
    private void Start()
    {        
        Gateway.Init( ServerUrl, GatewayPath, GatewayName );
        // Turned on before any call from this component is made.
        Gateway.Debug = true;
        if (!Application.isWebPlayer)
        {
            Gateway.SESSIONID = SESSIONID;
        }        
    }

    private void OnGUI()
    {
        GUI.skin = skin;
        GUI.Label(new Rect(Screen.width - 100, 5, 100, 25), "ULIB v3.3.0");
        if (GUI.Button(new Rect(Screen.width - 100, 30, 50, 25), "PREV"))
        {
            Application.LoadLevel(Application.loadedLevel - 1);
        }
        if (GUI.Button(new Rect(Screen.width - 50, 30, 50, 25), "NEXT"))
        {
            Application.LoadLevel(Application.loadedLevel + 1);
        }

        GUILayout.BeginArea(new Rect(Screen.width * 0.5f - 128, Screen.height * 0.5f - 256, 256, 512));
        GUILayout.Label(message, GUILayout.Width(300));

        if (GUILayout.Button("Load Score"))
        {            
            // Hiding first keeps the old table out of view until a valid reply arrives, and keeps
            // it hidden if the reply has another type.
            _winShow = false;
			Gateway.GetSender().Call("ScoreTable", "LoadScore", sortByScore , OnLoadScore);
        }
        // Read on the next click; changing it does not reload the table by itself.
        sortByScore = GUILayout.Toggle(sortByScore, "Sort By Score");

        GUILayout.FlexibleSpace();
        GUILayout.EndArea();

        if (_winShow)
        {
            _winRect = GUI.Window(0, _winRect, ShowScore, string.Empty) ;            
        }
    }

    private void OnLoadScore(object inObject)
    {
        // Any other reply, including null, is ignored without a message.
        if (inObject is Dictionary<int, ScoreLine>)
        {
            _scoreList = (Dictionary<int, ScoreLine>)inObject;
            _winShow = true;                        
        }
    }

    private void ShowScore(int winID)
    {
        scrollPos = GUILayout.BeginScrollView(scrollPos, false, true);
        {
            // Rows appear in the dictionary's enumeration order, with the key as the first column.
            foreach (KeyValuePair<int, ScoreLine> result in _scoreList)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(result.Key.ToString(), GUILayout.Width(30));
                GUILayout.Label(result.Value.Name, GUILayout.Width(150));
                GUILayout.Label(result.Value.Value.ToString(), GUILayout.Width(60));
                GUILayout.EndHorizontal();
            }
        }
        GUILayout.EndScrollView();
    }
}
