/*
 * Lets the user click the terrain to spawn target prefabs, then save them as prefab numbers and
 * positions and load them back. Storage is either a local compressed file or gateway calls to
 * "Spawn". _spawnList holds the live objects: Update appends to it, the clear and load buttons
 * destroy its objects and empty it, and OnLoad refills it. The GUI stays hidden until a
 * translation change has filled the label map. Both load paths end in OnLoad, and a remote save
 * reports back through OnSave.
 */
using UnityEngine;
using System.Collections.Generic;
using ULIB;

public class SaveLoadExample : MonoBehaviour
{
	public Transform[] Targets;
	private readonly List<MyGamePlayer> _spawnList = new List<MyGamePlayer>();
	private string _msg = string.Empty;
	public string ServerUrl=string.Empty, GatewayPath="/ulib/", GatewayName="gateway.php", languageListKey=string.Empty;
	public bool useLocalFile;
	public bool languageFromLocalFile;
	/// <summary>
	/// Both fields are static, so they are shared by every instance and kept across scene loads.
	/// _langLoaded is set and never cleared.
	/// </summary>
	private static Dictionary<string,string> _menuLangSpawn = new Dictionary<string, string>();
	static bool _langLoaded=false;
		
	private void Start()
	{
		// init gateway
		Gateway.Init(ServerUrl,GatewayPath,GatewayName);
		Gateway.Debug = false;
		if(!Application.isWebPlayer) Gateway.SESSIONID = "ONLYFORDEBUG";
		// init targets
		LanguageManager.TranslationChanged += EventOnChangeTranslation;
		
		// load translation
		if(LanguageManager.Translations.Length == 0) LanguageLoader.Init(languageFromLocalFile);
		else EventOnChangeTranslation(LanguageManager.Language);
		
		// view info in editor
		Debug.Log(Gateway.Gate);
	}
	
	private void EventOnChangeTranslation(string newLanguage)
	{ _menuLangSpawn = LanguageManager.GetKeyList(languageListKey); _langLoaded = true; }
	
	private void OnDestroy()
	{ LanguageManager.TranslationChanged -= EventOnChangeTranslation; }
	
	private void Update()
	{
		// GetMouseButton is true on every frame the button is held, so holding it over terrain
		// spawns one object per frame.
		if(Input.GetMouseButton(0))
		{
			var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if(Physics.Raycast(ray, out hit) && hit.collider is TerrainCollider)
			{
				var newTarget = new MyGamePlayer();
				// Next(3) returns 0, 1 or 2, so Targets needs at least three entries.
				var rnd = new System.Random();
				newTarget.Num = rnd.Next(3);
				newTarget.Pos = hit.point;
				// The object is placed one unit above the hit point, and that raised position is
				// what gets saved.
				newTarget.Pos.y += 1;
				newTarget.Transform = (Transform)Instantiate(Targets[newTarget.Num], newTarget.Pos, Quaternion.identity);
				_spawnList.Add(newTarget);
			}
		}
	}
	
	private void OnGUI()
	{
		if(_langLoaded)
		{
			GUI.Label(new Rect(Screen.width - 100, 5f, 100f, 25f), "ULIB v3.3.0");
			if(GUI.Button(new Rect(Screen.width - 100, 30f, 50f, 25f), "PREV")) Application.LoadLevel(Application.loadedLevel - 1);
			if(GUI.Button(new Rect(Screen.width - 50, 30f, 50f, 25f), "NEXT")) Application.LoadLevel(Application.loadedLevel + 1);
			// Every key read here must be in the map, or the dictionary indexer throws.
			GUILayout.Label(_menuLangSpawn["spawnexmsg"], GUILayout.Width(300f));
			GUILayout.Label(_menuLangSpawn["spawnex1"]);
			GUILayout.BeginHorizontal();
			if(GUILayout.Button(_menuLangSpawn["spawnexsave"], GUILayout.Width(75f))) SaveSpawned();
			GUILayout.Label(_menuLangSpawn["spawnex2"]);
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			if(GUILayout.Button(_menuLangSpawn["spawnexclear"], GUILayout.Width(75f))) {foreach(var hero in _spawnList) Destroy(hero.Transform.gameObject); _spawnList.Clear();}
			GUILayout.Label(_menuLangSpawn["spawnex3"]);
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			// The current objects are destroyed before loading, so the old ones do not stay
			// alongside the loaded set.
			if(GUILayout.Button(_menuLangSpawn["spawnexload"], GUILayout.Width(75f))) 
			{foreach(var hero in _spawnList) Destroy(hero.Transform.gameObject);_spawnList.Clear();LoadSpawned();}
			GUILayout.Label(_menuLangSpawn["spawnex4"]);
			GUILayout.EndHorizontal();
			LanguageLoader.ShowGUI();
			GUILayout.BeginHorizontal();
			GUILayout.Label(_msg);
			GUILayout.EndHorizontal();
			GUI.Label(new Rect(Screen.width*0.5f -128f,15f,256f,50f),_spawnList.Count.ToString());
		}
	}

	#region Serializable Hashtable
	
	/// <summary>
	/// Keys are list indexes starting at 0, so three spawns are saved under keys 0, 1 and 2. The
	/// local path reports the count at once; the remote path reports it when OnSave receives the
	/// reply.
	/// </summary>
	private void SaveSpawned()
	{
		var toSave = new Dictionary<int, MySpawn>();
		
		for(var i=0;i<_spawnList.Count;i++)
		{ var sp = _spawnList[i]; toSave.Add(i, new MySpawn(sp.Num, sp.Pos)); }
		
		if(useLocalFile && !Application.isWebPlayer)
		{
			var serializer = new Serializer();
			var dataRaw = serializer.Encode(toSave);
			dataRaw = serializer.Compress(dataRaw);
			var sFile = new System.IO.FileStream("./Assets/UnityPHPGateway/Example/Data/spawnlist.unp", System.IO.FileMode.Create);
			sFile.Write(dataRaw, 0, dataRaw.Length);
			sFile.Close();
			_msg = LanguageManager.GetReplacedLabel("spawnexsaved",toSave.Count.ToString());
		}
		else Gateway.GetSender().Call("Spawn", "Save", toSave, OnSave);
	}
	
	/// <summary>
	/// The reply's text form fills the count in the saved message.
	/// </summary>
	private void OnSave(object inData)
	{_msg = LanguageManager.GetReplacedLabel("spawnexsaved",inData.ToString());}
	
	private void LoadSpawned()
	{
		if(useLocalFile && !Application.isWebPlayer)
		{
			var file = new System.IO.FileStream("./Assets/UnityPHPGateway/Example/Data/spawnlist.unp", System.IO.FileMode.Open);
			var buffer = new byte[file.Length];
			file.Read(buffer, 0, (int)file.Length);
			file.Close();
			var serializer = new Serializer();
			OnLoad(serializer.Decode(buffer));
		}
		else
		{
			// The load call sends null arguments and takes its result in OnLoad.
			var sender = (WWWObject)Gateway.GetSender();
			sender.Call("Spawn", "Load", null, OnLoad);
		}
	}
	
	/// <summary>
	/// Expects a Dictionary&lt;int,MySpawn&gt;. Each Num indexes Targets, so it must be 0 to 2 for
	/// the prefab set shown here. The list is cleared before rebuilding, and the message reports
	/// how many objects were created.
	/// </summary>
	private void OnLoad(object inData)
	{
		Debug.Log(inData.ToString());
		
		var recivedData = (Dictionary<int,MySpawn>)inData;
		
		Debug.Log("Recived "+recivedData.Count);
		
		_spawnList.Clear();
		foreach(var sp in recivedData)
		{
			var newTarget = new MyGamePlayer();
			newTarget.Num = sp.Value.Num;
			newTarget.Pos = sp.Value.Pos;
			newTarget.Transform = (Transform)Instantiate(Targets[newTarget.Num], newTarget.Pos, Quaternion.identity);
			_spawnList.Add(newTarget);
		}
		_msg = LanguageManager.GetReplacedLabel("spawnexloaded",_spawnList.Count.ToString());
	}
	#endregion
}
