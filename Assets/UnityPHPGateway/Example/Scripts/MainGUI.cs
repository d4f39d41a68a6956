/*
 * Demo console for the gateway: it loads translations and a server-defined menu, draws menu
 * buttons that run command lists, and draws a column of buttons that each ask the server for a
 * value of one type. Replies are printed in a scrolling list at the bottom of the screen. Start
 * sets up the gateway and subscribes to translation and menu events; a translation change fetches
 * the menu when none is held, OnLoadMenu hands it to MenuManager, and OnChangeMenu takes menu 99
 * and turns the panels on. Received text lives in the static Recived list, and every Unity log
 * message is copied into output for the log window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ULIB;
using UnityEngine;

public class MainGUI : MonoBehaviour
{
    public string serverUrl = string.Empty;
    public string gatewayPath = "/ulib/";
    public string gatewayName = "gateway.php";
    public string sessionid = "ONLYFORDEBUG";

    public GUISkin skin;

    public Transform targetForMesh;    

    private WWWObject _ro;

    private static Dictionary<string, string> _menuLangSend = new Dictionary<string, string>();
    private static Dictionary<string, string> _menuLangGet = new Dictionary<string, string>();
    public bool languageFromFile;

    private static Dictionary<int, UMenu> _sendMenu = new Dictionary<int, UMenu>();

    
    /// <summary>
    /// One captured Unity log entry; HandleLog stores a message and its stack trace as two entries
    /// of the same type.
    /// </summary>
    public struct Logger
    {
        public LogType type;
        public string msg;
    }

    /// <summary>
    /// Grows by two entries for each log message; nothing here removes entries.
    /// </summary>
    public List<Logger> output = new List<Logger>();

    /// <summary>
    /// Static, so its text survives scene loads and is shared by all instances; it starts with
    /// "START".
    /// </summary>
    private static readonly List<string> Recived = new List<string>() {"START"};

    private Vector2 _vec;
    /// <summary>
    /// Static and set only by OnChangeMenu, so the menu and value panels stay hidden until a menu
    /// change is raised.
    /// </summary>
    private static bool _guiShow;
    private bool _logShow;
    private Vector2 _logscroll;

    /// <summary>
    /// Fixed at the screen centre; on 1024x768 it sits at (256, 256).
    /// </summary>
    private Rect logRect = new Rect(Screen.width * 0.5f - 256f, Screen.height * 0.5f - 128f, 512, 256);

      // Use this for initialization
    void Start()
    {        
        // Registered first so log messages from the gateway and language setup are captured too.
        Application.RegisterLogCallback( HandleLog );
               
        // Added on each Start, so reloading the scene appends this line again to the static list.
        Recived.Add("ULIB Version: 3.3.0");

        Gateway.Init( serverUrl, gatewayPath, gatewayName );
        if (!Application.isWebPlayer)
        {
            Gateway.SESSIONID = sessionid;
        }

        // Subscribed before LanguageLoader.Init so a change raised while loading is not missed; if
        // translations already exist, the handler runs at once.
        LanguageManager.TranslationChanged += EventOnChangeTranslation;        
        if (LanguageManager.Translations.Length == 0)
        {
            LanguageLoader.Init( languageFromFile );
        }
        else
        {
            EventOnChangeTranslation(LanguageManager.Language);
        }

        CommandManager.AddTarget("script", this);

        // This is the only subscription that turns the panels on, through OnChangeMenu.
        MenuManager.OnChangeMenu += OnChangeMenu;
    }

    void OnDestroy()
    {
        LanguageManager.TranslationChanged -= EventOnChangeTranslation;
        MenuManager.OnChangeMenu -= OnChangeMenu;
    }

    private static void EventOnChangeTranslation(string newLanguage)
    {
        Recived.Add( "LanguageManager change currentLanguage and actived translation - reload local translation list for part-key 'send' and 'get'" );

        _menuLangSend = LanguageManager.GetKeyList("send");
        _menuLangGet = LanguageManager.GetKeyList("get");               
        // The menu is fetched only while none is held; later language changes just swap the label
        // dictionaries.
        if (_sendMenu == null || _sendMenu.Count == 0)
        {
            LoadMenu();
        }
    }

    private static void LoadMenu()
    {
        // Asks the server for the "all" menu on MenuManager.Instance; the reply reaches OnLoadMenu
        // asynchronously.
        Gateway.GetSender().Call(MenuManager.Instance, "LoadMenu", "all", OnLoadMenu);
    }

    private static void OnLoadMenu(object inObject)
    {
        Debug.Log("Callback OnLoadMenu ");
        // Only a Dictionary<int, UMenu> is passed to MenuManager; anything else, including null,
        // just logs a warning.
        if (inObject is Dictionary<int, UMenu>)
        {
            Debug.Log("OnLoadMenu recived Dictionary<int,UMenu>");
            Dictionary<int, UMenu> menu = (Dictionary<int, UMenu>) inObject;
            MenuManager.AddPoints(menu, true);
        }
        else
        {
            Debug.LogWarning("OnLoadMenu recived NOT Dictionary<int,UMenu>" + inObject);
        }
    }

    private void OnChangeMenu(int val)
    {        
        // Whatever value the event carries, the menu with key 99 is the one shown.
        _sendMenu = MenuManager.GetMenu( 99 );
        _guiShow = true;        
    }

    void OnGUI()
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

        if (_guiShow)
        {                        
            GUILayout.BeginArea(new Rect(0f, 55f, 200.0f, Screen.height));
            // Where draws a button for every entry as the foreach enumerates it and yields only
            // the clicked one, so Execute runs that entry's commands in the same frame. Each label
            // is a key looked up in the "send" list.
            foreach(var uMenu in _sendMenu.Where( uMenu => GUILayout.Button( _menuLangSend[uMenu.Value.label] ))  )            
            {                
                CommandManager.Execute(uMenu.Value.commands);
            }
            GUILayout.Space(15f);
            LanguageLoader.ShowGUI();
            GUILayout.EndArea();

            GUILayout.BeginArea(new Rect(Screen.width - 210f, 55, 200.0f, Screen.height));

            ServerToClient();

            GUILayout.EndArea();
        }

        GUILayout.BeginArea(new Rect(25f, Screen.height - 130f, Screen.width - 50f, 128));
        // Drawn regardless of _guiShow, so received lines stay visible even while the panels are
        // hidden.
        _vec = GUILayout.BeginScrollView(_vec);
        {
            foreach (var t in Recived)
            {
                GUILayout.Label(t);
            }
            GUILayout.EndScrollView();
            GUILayout.EndArea();

            // An unlabeled button in the bottom-right corner toggles the log window.
            if (GUI.Button(new Rect(Screen.width - 50, Screen.height - 25, 50, 25), string.Empty))
            {
                ShowLog();
            }
           
            if (_logShow)
            {
                // The returned rectangle is discarded, so this window is drawn at logRect every
                // frame.
                GUI.Window(99, logRect, ShowLogWindow, string.Empty);
            }
        }
    }

    private void ServerToClient()
    {
        // Repeats the caller's check, so calling this while the panels are hidden draws nothing.
        if (_guiShow)
        {
            //Value
            //----------
            if (GUILayout.Button(_menuLangGet["getfalse"]))
            {
                // Each button asks the server's ServerToClient method for one value type by name;
                // every reply goes to OnGetAnswer.
                SetSender("MyObject", "ServerToClient", "false");
            }
            //-----------
            if (GUILayout.Button(_menuLangGet["gettrue"]))
            {
                SetSender("MyObject", "ServerToClient", "true");
            }
            //-----------
            if (GUILayout.Button(_menuLangGet["getint"]))
            {
                SetSender("MyObject", "ServerToClient", "int");
            }
            //-----------
            if (GUILayout.Button(_menuLangGet["getfloat"]))
            {                
                SetSender("MyObject", "ServerToClient", "float");
            }
            //-----------
            if (GUILayout.Button(_menuLangGet["getstring"]))
            {                
                SetSender("MyObject", "ServerToClient", "string");
            }

            //Collection
            //-----------
            if (GUILayout.Button(_menuLangGet["getarray"]))
            {
                SetSender("MyObject", "ServerToClient", "array");
            }
            //-----------
            if (GUILayout.Button(_menuLangGet["getarraylist"]))
            {
                SetSender("MyObject", "ServerToClient", "arraylist");
            }
            //-----------
            if (GUILayout.Button(_menuLangGet["gethashtable"]))
            {
                SetSender("MyObject", "ServerToClient", "hashtable");
            }
            //-----------
            if (GUILayout.Button(_menuLangGet["getlist"]))
            {
                SetSender("MyObject", "ServerToClient", "list");
            }
            //-----------
            if (GUILayout.Button(_menuLangGet["getdict"]))
            {
                SetSender("MyObject", "ServerToClient", "dictionary");
            }

            //Math
            //-----------
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(_menuLangGet["getv2"]))
            {                
                SetSender("MyObject", "ServerToClient", "vec2");
            }
            //-----------
            if (GUILayout.Button(_menuLangGet["getv3"]))
            {                
                SetSender("MyObject", "ServerToClient", "vec3");
            }
            //-----------
            if (GUILayout.Button(_menuLangGet["getv4"]))
            {                
                SetSender("MyObject", "ServerToClient", "vec4");
            }
            GUILayout.EndHorizontal();

            //Other
            //-----------
            if (GUILayout.Button(_menuLangGet["getcolor"]))
            {
                SetSender("MyObject", "ServerToClient", "color");
            }
            //-----------
            if (GUILayout.Button(_menuLangGet["getmesh"]))
            {
                SetSender("MyObject", "ServerToClient", "mesh");
            }
            //-----------
            if (GUILayout.Button(_menuLangGet["gettexture"]))
            {
                SetSender("MyObject", "ServerToClient", "texture2d");
            }
        }
    }

    private void SetSender(string objName, string callMethod, object param)
    {
        // The cast throws if the gateway's sender is not a WWWObject.
        _ro = (WWWObject) Gateway.GetSender();        
        _ro.Call(objName, callMethod, param, OnGetAnswer);
    }

    // method extern
    public void SendValue(object param)
    {                
        Debug.Log( "SendValue " + param );
        // Replies arrive at the same OnGetAnswer as the ServerToClient requests.
        Gateway.GetSender().Call("MyObject", "ClientToServer", param, OnGetAnswer);
    }

    private void OnGetAnswer(object inData)
    {                
        // Null is handled first so ToString below is never called on it.
        if (inData == null)
        {
            Recived.Add("RECIVED NULL");
        }
        else
        if (inData is Mesh)            
        {
            // A Mesh replaces the mesh on targetForMesh, which must have a MeshFilter.
            targetForMesh.GetComponent<MeshFilter>().mesh = (Mesh) inData;
            Recived.Add( inData.ToString() );
        }
        else
        if (inData is Texture2D)
        {
            // A Texture2D becomes the main texture of targetForMesh's material, so a fetched mesh
            // and texture can be combined.
            targetForMesh.GetComponent<MeshRenderer>().material.mainTexture = (Texture2D) inData;
            Recived.Add("TEXTURE");
        }
        else
        {
            Recived.Add(inData.ToString());
        }
    }    

    private void FixedUpdate()
    {
        // Turns about the up axis at 15 degrees per second; with a 0.02 s fixed step that is 0.3
        // degrees per call.
        targetForMesh.Rotate(Vector3.up * Time.deltaTime * 15f );
    }

    private void ShowLog()
    {
        _logShow = !_logShow;
    }

    private void ShowLogWindow( int wid)
    {
        _logscroll = GUILayout.BeginScrollView(_logscroll, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));

        foreach( Logger log in output)
        {
            // Warnings, errors, asserts and exceptions are drawn in red.
            if ( log.type != LogType.Log)
            {
                GUI.color = Color.red;
            }
            GUILayout.Label( log.msg );
            // Reset after each message so the separator and the entries after it are not tinted.
            GUI.color = Color.white;
            GUILayout.Label("---------------------------------");
        }
        GUILayout.EndScrollView();
    }

    void HandleLog(string logString, string stackTrace, LogType ltype)
    {
        // Message and stack trace are stored as separate entries, so each shows as its own label.
        output.Add( new Logger() { msg = logString, type = ltype } );
        output.Add(new Logger() { msg = stackTrace, type = ltype });
    }
}
