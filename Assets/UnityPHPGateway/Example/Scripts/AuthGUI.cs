/*
 * Draws a centred login form once a translation has loaded, and sends the entered login, password
 * and captcha to the gateway's Auth module. Start sets up the gateway and subscribes to
 * translation changes. The change handler loads the string table and turns the form on. OnAuth
 * handles the reply: a captcha image adds a captcha field, and the expected success string swaps
 * the form for a message and loads scene 1.
 */
using UnityEngine;
using ULIB;

public class AuthGUI : MonoBehaviour {
    private const char MaskChar = '*';
    private const string Message = "authLoginMsg";

    public string serverUrl 			= string.Empty;
    public string gatewayPath 			= "unp/";
    public string gatewayName 			= "gateway.php";
    public string sessionid 			= "ONLYFORDEBUG";
    private string _login 				= string.Empty;
    private string _pass 				= string.Empty;
    private string _captcha 			= string.Empty;
    public string languageListKey 		= string.Empty;
    private bool _showForm 				= false;
    private bool _loginCorrect 			= false;
    private Rect _rect;

    public GUISkin skin;

    private Texture2D _captchaTexture;

    public bool languageFromLocalFile;

    void Start () {
        // Done in Start, before the form can appear, because the send button asks Gateway for a
        // sender.
        ULIB.Gateway.Init (serverUrl, gatewayPath, gatewayName);

        if (Application.isWebPlayer == false) {
            Gateway.SESSIONID = sessionid;
        }

        // Subscribed before LanguageLoader.Init, so a change raised during Init still reaches the
        // handler.
        ULIB.LanguageManager.TranslationChanged += EventOnChangeTranslation;

        LanguageLoader.Init (languageFromLocalFile);

        // A 256x256 box centred on screen: on 1024x768 its top-left corner is (384, 256).
        _rect = new Rect ((Screen.width * 0.5f) - 128f, (Screen.height * 0.5f) - 128f, 256f, 256f);
    }

    /// <summary>
    /// Replaced on each translation change, and OnGUI indexes it directly, so the list must hold
    /// authHelp, authLogin, authPass and authSend.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, string> _myCurrentTranslation = new System.Collections.Generic.Dictionary<string, string>();

    private void EventOnChangeTranslation (string activedTranslation) {
        _myCurrentTranslation	= ULIB.LanguageManager.GetKeyList (languageListKey);
        _showForm				= true;
    }

    void OnDestroy () {
        // The event is reached through the type, so removing the handler keeps it from calling
        // this destroyed object.
        ULIB.LanguageManager.TranslationChanged -= EventOnChangeTranslation;
    }

    void OnGUI () {
        GUI.skin = skin;

        GUI.Label (new Rect (Screen.width - 100, 5, 100, 25), "ULIB v3.3.0");
        
        if (GUI.Button (new Rect (Screen.width - 50, 30, 50, 25), "NEXT")){
            Application.LoadLevel (Application.loadedLevel + 1);
        }

        if(_showForm) {
            GUILayout.Label (_myCurrentTranslation["authHelp"]);

            GUILayout.BeginArea(_rect, string.Empty, "box");
            GUILayout.Label ("ulib/ulib", GUILayout.ExpandWidth (true));
            GUILayout.BeginHorizontal ();
            GUILayout.Label (_myCurrentTranslation["authLogin"], GUILayout.Width (80f));
            _login = GUILayout.TextField(_login);
            GUILayout.EndHorizontal ();
            GUILayout.BeginHorizontal ();
            GUILayout.Label (_myCurrentTranslation["authPass"], GUILayout.Width (80f));
            _pass = GUILayout.PasswordField(_pass, MaskChar);
            GUILayout.EndHorizontal ();
            GUILayout.FlexibleSpace ();
            if (_captchaTexture != null) {
                GUILayout.Label (_captchaTexture);
                _captcha = GUILayout.TextField (_captcha);
            }

            GUILayout.BeginHorizontal ();
            if (GUILayout.Button (_myCurrentTranslation["authSend"])) {
                RemoteObject sender = Gateway.GetSender ();
                string moduleName = "Auth";
                string functionName = "CheckCaptcha";
                System.Collections.Generic.Dictionary<string, string> par = new System.Collections.Generic.Dictionary<string, string>();
                par.Add("login", _login);
                par.Add("pass", _pass);
                // Sent even when empty, before any captcha image has arrived.
                par.Add("captcha", _captcha);
                sender.Call (moduleName, functionName, par, OnAuth);
            }
            GUILayout.EndHorizontal ();
            LanguageLoader.ShowGUI ();

            GUILayout.EndArea();
        }

        if(_loginCorrect) {
            GUILayout.BeginArea (_rect, string.Empty, "box");
            GUILayout.BeginHorizontal ();
            GUILayout.Label (LanguageManager.GetLabel(Message));
            GUILayout.EndHorizontal ();
            GUILayout.EndArea ();
        }
    }

    void OnAuth (object inData) {
        // A texture reply is kept, so OnGUI shows the image and a captcha field.
        if (inData is Texture2D) {
            _captchaTexture = (Texture2D)inData;
        }
        else {
            // Other replies are compared by their string form; anything else is only logged, and
            // the form stays.
            if (inData.ToString () == "AnyVerifyHere") {
                _showForm				= false;
                _loginCorrect 			= true;
                Application.LoadLevel (1);
            }
            else {
                Debug.Log (inData.ToString());
            }
        }
    }
}
