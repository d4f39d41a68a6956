/*
 * A demo panel that builds a small list of commands addressed to itself and runs them through
 * CommandManager. It can also save or load that list, either as a local file or, in the web player
 * or when useLocalFile is off, through a gateway call. Start must run before the panel draws: it
 * sets up the gateway, registers this component under the target name "script" that every command
 * in the list uses, and arranges for the translation key list to load. Until that list arrives,
 * OnGUI draws only the level buttons, because every label, including message, is a key into it.
 */
using System.Collections.Generic;
using System.IO;
using ULIB;
using UnityEngine;

public class CommandEx : MonoBehaviour
{

    public string serverUrl;            //optional
    public string gatewayPath;          //optional
    public string gatewayName;          //optional
    /// <summary>
    /// Copied to Gateway.SESSIONID in Start, and only when not running in the web player.
    /// </summary>
    public string sessionid;            //only for unity desktop application

    public bool languageFromLocalFile;
    /// <summary>
    /// Part-key passed to LanguageManager.GetKeyList; the dictionary it returns supplies the
    /// panel's labels.
    /// </summary>
    public string languageListKey;

    /// <summary>
    /// When false, or in the web player, saving reports failure and loading goes through the
    /// gateway instead of the file.
    /// </summary>
    public bool useLocalFile;

    /// <summary>
    /// Set by ShowMessage; once true the window stays open, since nothing here clears it.
    /// </summary>
    private bool _winShow;
    private Rect _winRect;
    private string _winMsg;

    /// <summary>
    /// Holds a translation key, not display text; OnGUI looks it up in _menuLangCommand, so every
    /// value assigned here must exist in the loaded key list.
    /// </summary>
    public string message;

    /// <summary>
    /// Guards OnGUI, whose dictionary lookups would throw before the key list is loaded.
    /// </summary>
    private bool _langLoaded;

    /// <summary>
    /// Replaced rather than edited by the clear button and by loading, so Execute always receives
    /// whichever list is current.
    /// </summary>
    private List<UCommand> _commandList;

    /// <summary>
    /// SpawnPlayer indexes this array with the new player's Num, which must fall within its bounds.
    /// </summary>
    public Transform[] Targets;
    public string targetFileName;
    public bool compress;

    private MyPlayer _player;
    /// <summary>
    /// Static, so it is shared by every instance and keeps the last loaded key list across scene
    /// loads.
    /// </summary>
    private static Dictionary<string, string> _menuLangCommand = new Dictionary<string, string>();

    public CommandEx()
    {
        languageListKey = "commex";
        useLocalFile = true;

        // Each command names the "script" target and either a method to call with parameters or,
        // as in the last one, the message field to set to a value.
        _commandList = new List<UCommand>
                           {
                               new UCommand
                                   {
                                       label = "Command0",
                                       member = "ShowMessage",
                                       target = "script",
                                       parameters = new object[] {"commexwinmsg"}
                                   },
                               new UCommand
                                   {
                                       id = 1,
                                       label = "Command1",
                                       member = "SpawnPlayer",
                                       target = "script",
                                       parameters = new object[] {new Vector3(2f, -1f, -3f)}
                                   },
                               new UCommand
                                   {
                                       id = 2,
                                       label = "Command2",
                                       member = "message",
                                       target = "script",
                                       value = "commexruned"
                                   }
                           };
        targetFileName = "commands";
        serverUrl = string.Empty;
        gatewayPath = "unp/";
        gatewayName = "gateway.php";
        sessionid = "ONLYFORDEBUG";
        // Centred from the screen size at construction. For example, a 1024x768 screen puts the
        // 256x256 window at (384, 256).
        _winRect = new Rect(Screen.width*0.5f - 128f, Screen.height*0.5f - 128f, 256, 256);
        _winMsg = "WINDOWS MESSAGE";
        message = "commexmsg";
    }

    // Use this for initialization
    private void Start()
    {
        Gateway.Init(serverUrl, gatewayPath, gatewayName);        
        if (!Application.isWebPlayer)
        {
            Gateway.SESSIONID = sessionid;
        }

        // Registers this component under the name that every command in _commandList uses as its
        // target.
        CommandManager.AddTarget("script", this );

        // Subscribing before LanguageLoader.Init means a translation change raised during loading
        // still reaches this component.
        LanguageManager.TranslationChanged += EventOnChangeTranslation;
        // With no translations yet, Init loads them; otherwise they already exist, so the handler
        // is called directly to fill the key list now.
        if (LanguageManager.Translations.Length == 0)
        {
            LanguageLoader.Init(languageFromLocalFile);
        }
        else
        {
            EventOnChangeTranslation(LanguageManager.Language);
        }
    }

    private void EventOnChangeTranslation(string newLanguage)
    {
        _menuLangCommand = LanguageManager.GetKeyList(languageListKey);
        _langLoaded = true;
    }

    private void OnDestroy()
    {
        LanguageManager.TranslationChanged -= EventOnChangeTranslation;
    }

    private void OnGUI()
    {
        GUI.Label(new Rect(Screen.width - 100, 5, 100, 25), "ULIB v3.3.0");
        if (GUI.Button(new Rect(Screen.width - 100, 30, 50, 25), "PREV"))
        {
            Application.LoadLevel(Application.loadedLevel - 1);
        }
        if (GUI.Button(new Rect(Screen.width - 50, 30, 50, 25), "NEXT"))
        {
            Application.LoadLevel(Application.loadedLevel + 1);
        }
        if (_langLoaded)
        {
            // message is a key, so this shows its translation, for example that of "commexsaved"
            // after a save.
            GUILayout.Label(_menuLangCommand[message], GUILayout.Width(300));
            compress = GUILayout.Toggle( compress, _menuLangCommand["commexcompress"] );
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(_menuLangCommand["commexRun"], GUILayout.Width(75)))
            {
                // Runs every command in the current list; after the clear button the list is empty
                // and nothing runs.
                CommandManager.Execute(_commandList);
            }
            GUILayout.Label(_menuLangCommand["commex1"]);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            // These three buttons take their labels from LanguageManager directly rather than from
            // the commex key list.
            if (GUILayout.Button(LanguageManager.GetLabel("spawnexsave"), GUILayout.Width(75)))
            {
                SaveCommands();
            }
            GUILayout.Label(_menuLangCommand["commex2"]);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button(LanguageManager.GetLabel("spawnexclear"), GUILayout.Width(75)))
            {
                // Replaces the list with an empty one, so a save after this writes an empty list.
                _commandList = new List<UCommand>();
            }
            GUILayout.Label(_menuLangCommand["commex3"]);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button(LanguageManager.GetLabel("spawnexload"), GUILayout.Width(75)))
            {
                LoadCommands();
            }
            GUILayout.Label(_menuLangCommand["commex4"]);
            GUILayout.EndHorizontal();

            LanguageLoader.ShowGUI();

            if (_winShow)
            {
                // GUI.Window returns the possibly moved rectangle, which is kept so the window
                // stays where it was dragged.
                _winRect = GUI.Window(0, _winRect, WindowFunc, string.Empty);
            }
        }
    }

    private void WindowFunc(int id)
    {
        // _winMsg is looked up as a label key, so ShowMessage("commexwinmsg") displays that key's
        // translation.
        GUILayout.Label(LanguageManager.GetLabel(_winMsg));
    }

    // method extern
    public void ShowMessage(string msg)
    {
        _winMsg = msg;
        _winShow = true;
    }

    /// <summary>
    /// Spwan a new player
    /// </summary>
    /// <param name="pos"></param>
    public void SpawnPlayer(Vector3 pos)
    {
        // Only Pos is set; Num keeps whatever MyPlayer gives it and selects the prefab below.
        _player = new MyPlayer
                      {                          
                          Pos = pos,                          
                      };

        _player.Transform =
            (Transform) Instantiate( Targets[_player.Num], _player.Pos, Quaternion.identity);
    }

    /// <summary>
    /// Save the commands
    /// </summary>
    private void SaveCommands()
    {
        // The local file is used only outside the web player and when useLocalFile is set.
        if (useLocalFile && !Application.isWebPlayer)
        {
            Serializer commandSerializer = new Serializer();
            byte[] bytes = commandSerializer.Encode(_commandList);
            // Compression is applied after encoding, so with the toggle on the file holds
            // compressed encoded bytes.
            if (compress)
            {
                bytes = commandSerializer.Compress( bytes );
            }
            // FileMode.Create overwrites any existing file at this fixed path, relative to the
            // working directory.
            FileStream flux =
                new FileStream("./Assets/UnityPHPGateway/Example/Data/commands.unp", FileMode.Create);
            flux.Write(bytes, 0, bytes.Length);
            flux.Close();

            message = "commexsaved";
        }
        else
        {
            // Saving has no gateway path; outside the local-file case it only reports failure.
            message = "commexsavefail";
        }
    }

    private void OnLoadCommands(object inData)
    {
        // The cast throws if the decoded or received object is not a List<UCommand>.
        _commandList = (List<UCommand>) inData;
        message = "commexloaded";
    }

    /// <summary>
    /// Load the commands
    /// </summary>
    private void LoadCommands()
    {
        if (useLocalFile && !Application.isWebPlayer)
        {
            FileStream flux =
                new FileStream("./Assets/UnityPHPGateway/Example/Data/commands.unp", FileMode.Open);
            // The whole file is read into one buffer sized from its length.
            byte[] bytes = new byte[flux.Length];
            flux.Read(bytes, 0, (int)flux.Length);
            flux.Close();

            Serializer commandSerializer = new Serializer();

            OnLoadCommands(commandSerializer.Decode(bytes));
        }
        else
        {
            // The reply arrives later; until then message shows the loading key and _commandList
            // is unchanged.
            Gateway.GetSender().Call("MyObject", "GetCommands", null, OnLoadCommands);
            message = "commexloading";
        }
    }
}
