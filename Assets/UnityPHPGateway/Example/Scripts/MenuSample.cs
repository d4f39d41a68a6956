/*
 * Drives a sample menu screen. On start it sets up the gateway, registers the menu manager and
 * itself as command targets, and makes sure a translation is loaded. Every translation change then
 * reloads the menu, either from a local serialized file or through a gateway call whose reply
 * OnLoadMenu unpacks. Menu and index change events refresh the cached current menu, which OnGUI
 * draws as buttons, and a clicked button is run through MenuManager. The public methods only set
 * fields that OnGUI and Update read.
 */
using UnityEngine;
using ULIB;
using System.Collections.Generic;
using System.Linq;

public class MenuSample : MonoBehaviour
{
	public bool languageFromFile;
	public string menuFileName = "gamemenu";
	public bool localLoad;
	public bool fromDataBase;
	public string gatewayServer = string.Empty;
	public string path = "/ulib/";
	public string gatewayFile = "gateway.php";
	public GUISkin skin;
	public Texture2D bg;
	/// <summary>
	/// Replaced on every menu or index change; it starts empty, so OnGUI draws no menu buttons
	/// until the first menu arrives.
	/// </summary>
	private Dictionary<int,UMenu> _currentMenu;
	private bool _showWin;
	private bool _showScore;
	private Rect _winRect;
	private Rect _scoreRect;
	private string _msgString;
	private float _menuLeft;
	private readonly Serializer _serializer;
	private readonly Dictionary<int, string> _score;
	
	/// <summary>
	/// Both windows are 256 by 256 and centred on the screen size seen at construction. On a 1024
	/// by 768 screen they open at x 384, y 256. The score map holds seven fixed lines, keyed 1 to
	/// 7.
	/// </summary>
	public MenuSample()
	{
		_currentMenu = new Dictionary<int, UMenu>();
		_winRect = new Rect (Screen.width * 0.5f - 128f, Screen.height * 0.5f - 128f, 256f, 256f);
		_scoreRect = new Rect (Screen.width * 0.5f - 128f, Screen.height * 0.5f - 128f, 256f, 256f);
		_msgString = string.Empty;
		_menuLeft = 64f;
		_serializer = new Serializer();
		_score = new Dictionary<int, string>();
		_score.Add(1, "Player 2 	654");
		_score.Add(2, "Player 7 	543");
		_score.Add(3, "Player 6 	432");
		_score.Add(4, "Player 5 	321");
		_score.Add(5, "Player 1 	210");
		_score.Add(6, "Player 4 	123");
		_score.Add(7, "Player 3 	111");
	}
	
	private void Start()
	{
		// init gateway
		Gateway.Init(gatewayServer, path, gatewayFile);
		if(!Application.isWebPlayer)Gateway.SESSIONID = "ONLYFORDEBUG";
		Gateway.Debug = true;
		
		// init targets
		LanguageManager.TranslationChanged += EventOnChangeTranslation;
		CommandManager.AddTarget("MyMenuManager", MenuManager.GetInstance());
		CommandManager.AddTarget("MyScript", this);
		
		// init menu for view
		MenuManager.OnChangeMenu += OnMenuChange;
		MenuManager.OnChangeIndex += OnMenuChange;
		
		// load translation
		if(LanguageManager.Translations.Length == 0) LanguageLoader.Init(languageFromFile);
		else EventOnChangeTranslation(LanguageManager.Language);
	}
	
	/// <summary>
	/// Runs on every language change, so the menu and commands are rebuilt each time. The local
	/// branch reads the whole .unp file and decodes it to a Hashtable that must hold "commands" and
	/// "menu". Commands are added before the menu is assigned.
	/// </summary>
	private void EventOnChangeTranslation(string newLanguage)
	{
		if(localLoad && !Application.isWebPlayer)
		{
			var file = new System.IO.FileStream("./Assets/UnityPHPGateway/Example/Data/"+menuFileName+".unp", System.IO.FileMode.Open);
			var buffer = new byte[file.Length];
			file.Read(buffer, 0, (int)file.Length);
			file.Close();
			var dic = (System.Collections.Hashtable)_serializer.Decode(buffer);
			// Add Commands and Create Menu
			CommandManager.AddCommands((Dictionary<int, UCommand>)dic["commands"], true);
			MenuManager.Menu = (Dictionary<int, UMenu>)dic["menu"];
		}
		else
		{
			// load menu from server
			Gateway.GetSender().Call(MenuManager.Instance, "ReadMenu", fromDataBase, OnLoadMenu);
		}
	}
	
	/// <summary>
	/// A reply that is not a Hashtable is only logged and ignored. Commands are taken from the
	/// reply only when fromDataBase is set, but the menu is always taken from it.
	/// </summary>
	private void OnLoadMenu(object inObject)
	{
		Debug.Log("OnLoadMenu");
		if(inObject is System.Collections.Hashtable)
		{
			Debug.Log("OnLoadMenu OK");
			var dic = (System.Collections.Hashtable)inObject;
			if(fromDataBase)
			{
				// Load Commands and Create Menu
				var dbCommands = (Dictionary<int, UCommand>)dic["commands"];
				CommandManager.AddCommands(dbCommands, true);
			}
			MenuManager.Menu = (Dictionary<int, UMenu>)dic["menu"];
		}
	}
	
	private bool _moveWin;
	private float _targetMove;
	/// <summary>
	/// At 60 frames per second each step is about 0.17, or 10 units per second. A slide from 64 to
	/// a target of 300 takes about 23.6 seconds and overshoots by at most one step.
	/// </summary>
	private void Update()
	{
		if(_moveWin)
		{
			// The step follows the frame time, so the slide keeps one speed; it stops once
			// _menuLeft reaches or passes _targetMove.
			if(_menuLeft < _targetMove) _menuLeft += Time.deltaTime * 10f;
			else _moveWin = false;
		}
	}
	
	/// <summary>
	/// Removes the same handlers added in Start, so the managers' events no longer call into a
	/// destroyed object.
	/// </summary>
	private void OnDestroy()
	{
		LanguageManager.TranslationChanged -= EventOnChangeTranslation;
		MenuManager.OnChangeMenu -= OnMenuChange;
		MenuManager.OnChangeIndex -= OnMenuChange;
	}
	
	/// <summary>
	/// Serves both the menu and the index events; the value passed in is ignored and the whole
	/// current menu is fetched again.
	/// </summary>
	private void OnMenuChange(int val)
	{
		_currentMenu = MenuManager.GetCurrentMenu();
	}
	
	private void OnGUI()
	{
		GUI.Label(new Rect(Screen.width - 100, 5f, 100f, 25f), "ULIB v3.3.0");
		if(GUI.Button(new Rect(Screen.width - 100, 30f, 50f, 25f), "PREV")) Application.LoadLevel(Application.loadedLevel - 1);
		
		// The custom skin is set only after the top-right label and button, so those two use the
		// default skin.
		GUI.skin = skin;
		
		// label top
		GUI.Label(new Rect(10f, 10f, Screen.width - 110, 100f), LanguageManager.GetLabel("menuexMsg"));
		
		// background window
		GUI.DrawTexture(new Rect(_menuLeft, Screen.height * 0.5f - 256f, 256f, 512f), bg);
		// group menu
		GUI.BeginGroup(new Rect(_menuLeft+10f, Screen.height * 0.5f - 225f, 220, 450));
		GUILayout.BeginVertical(GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
		GUILayout.FlexibleSpace();
		
		// show sub menu
		foreach(var point in _currentMenu.Where(point => GUILayout.Button(LanguageManager.GetLabel("menuex"+point.Value.label), "sampleButton")))
			MenuManager.Run(point.Value);		
		
		GUILayout.EndVertical();
		GUI.EndGroup();
		// message window
		if(_showWin) _winRect = GUI.Window(1,_winRect,WinShow, string.Empty);
		
		if(_showScore) _scoreRect = GUI.Window(2,_scoreRect,ScoreWin, string.Empty);
	}
	
	// function commands
	private void WinShow(int winId)
	{
		GUILayout.Label(_msgString);
	}
	
	public void ChangeLanguage(string lang)
	{
		LanguageManager.Language = lang;
	}
	
	public void HideAll()
	{
		_showWin = false;
		_showScore = false;
	}
	
	public void ShowMessage(string winMessage)
	{
		_msgString = winMessage;
		_showWin = true;
	}
	
	/// <summary>
	/// Ignored while a slide is running. Otherwise the menu restarts from the left edge at 64 and
	/// slides toward targetPosX.
	/// </summary>
	public void StartGame(float targetPosX)
	{
		if(!_moveWin)
		{
			_menuLeft = 64f;
			_targetMove = targetPosX;
			_moveWin = true;
		}
	}
	
	/// <summary>
	/// Each call flips the score window between shown and hidden.
	/// </summary>
	public void ScoreShow()
	{
		_showScore = !_showScore;
	}
	
	private void ScoreWin(int id)
	{
		GUILayout.Label("Game Score", GUILayout.ExpandWidth(true));
		foreach(var line in _score) GUILayout.Label(line.Key + " : " + line.Value);
	}
}
