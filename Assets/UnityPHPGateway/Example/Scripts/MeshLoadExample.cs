/*
 * Lets the user save, load and clear the mesh on the target object. It works either with a local
 * compressed file in the example Data folder or through gateway calls to the server-side
 * "MyObject" methods. The form stays hidden until the first translation change, because its labels
 * come from LanguageManager. Both load paths end in OnLoadMesh, which assigns the result as the
 * shared mesh.
 */
using UnityEngine;
using ULIB;

public class MeshLoadExample : MonoBehaviour
{
	public Transform target;
	public string targetFileName = "tower";
	public Material material;
	public bool usedLocalMeshFile = true;
	public bool languageFromLocalFile = false;
	public string serverUrl = "http://yourhost.example";
	public string gatewayPath = "/ulib/";
	public string gatewayName = "gateway.php";
	public string sessionid = "ONLYFORDEBUG";
	public string languageListKey = "meshex";
	/// <summary>
	/// Stays false until EventOnChangeTranslation has run at least once.
	/// </summary>
	private bool _showForm;
	
	private void Start()
	{
		// init gateway
		Gateway.Init(serverUrl, gatewayPath, gatewayName);
		// The configured session id is used only outside the web player.
		if(!Application.isWebPlayer) Gateway.SESSIONID = sessionid;
		// init targets
		LanguageManager.TranslationChanged += EventOnChangeTranslation;
		
		// load translation
		if(LanguageManager.Translations.Length == 0) LanguageLoader.Init(languageFromLocalFile);
		else EventOnChangeTranslation(LanguageManager.Language);
	}
	
	#region Language over Gateway
	
	private void EventOnChangeTranslation(string activedTranslation) 
	{ _showForm = true; }
	
	private void OnDestroy()
	{ LanguageManager.TranslationChanged -= EventOnChangeTranslation; }
	
	#endregion
	
	private void OnGUI()
	{
		GUI.Label(new Rect(Screen.width - 100, 5f, 100f, 25f), "ULIB v3.3.0");
		if(GUI.Button(new Rect(Screen.width - 100, 30f, 50f, 25f), "PREV")) Application.LoadLevel(Application.loadedLevel - 1);
		if(GUI.Button(new Rect(Screen.width - 50, 30f, 50f, 25f), "NEXT")) Application.LoadLevel(Application.loadedLevel + 1);
		
		if(_showForm)
		{
			GUILayout.BeginHorizontal();
			if(GUILayout.Button(LanguageManager.GetLabel("spawnexload"), GUILayout.Width(100f))) LoadMesh();
			GUILayout.Label(LanguageManager.GetLabel("meshex1"));
			GUILayout.EndHorizontal();
		
			GUILayout.BeginHorizontal();
			if(GUILayout.Button(LanguageManager.GetLabel("spawnexsave"), GUILayout.Width(100f))) SaveMesh();
			GUILayout.Label(LanguageManager.GetLabel("meshex2"));
			GUILayout.EndHorizontal();
		
			GUILayout.BeginHorizontal();
			// Clearing sets the shared mesh to null, after which SaveMesh does nothing until a
			// mesh is loaded again.
			if(GUILayout.Button(LanguageManager.GetLabel("spawnexclear"), GUILayout.Width(100f))) target.GetComponent<MeshFilter>().sharedMesh = null;
			GUILayout.EndHorizontal();
		
			GUILayout.BeginHorizontal();
			usedLocalMeshFile = GUILayout.Toggle(usedLocalMeshFile, LanguageManager.GetLabel("meshexLocal"));
			GUILayout.EndHorizontal();
			
			LanguageLoader.ShowGUI();
		}
	}
	
	#region Mesh
	
	/// <summary>
	/// Does nothing when the target has no mesh. The local path encodes, then compresses, and
	/// FileMode.Create overwrites any earlier file of that name. The remote call passes no
	/// callback, so no result comes back.
	/// </summary>
	private void SaveMesh()
	{
		if(target.GetComponent<MeshFilter>().sharedMesh != null)
		{
			if(usedLocalMeshFile && !Application.isWebPlayer)
			{
				var serializer = new Serializer();
				var dataRaw = serializer.Encode(target.GetComponent<MeshFilter>().sharedMesh);
				dataRaw = serializer.Compress(dataRaw);
				var sFile = new System.IO.FileStream("./Assets/UnityPHPGateway/Example/Data/"+targetFileName+".unp", System.IO.FileMode.Create);
				sFile.Write(dataRaw, 0, dataRaw.Length);
				sFile.Close();
			}
			else Gateway.GetSender().Call("MyObject", "SaveMesh", target.GetComponent<MeshFilter>().sharedMesh);
		}
	}
	
	/// <summary>
	/// The local path reads the whole file and hands the decoded object to OnLoadMesh before
	/// returning. The remote path passes OnLoadMesh as the callback for the reply.
	/// </summary>
	private void LoadMesh()
	{
		if(usedLocalMeshFile && !Application.isWebPlayer)
		{
			var file = new System.IO.FileStream("./Assets/UnityPHPGateway/Example/Data/"+targetFileName+".unp", System.IO.FileMode.Open);
			var buffer = new byte[file.Length];
			file.Read(buffer, 0, (int)file.Length);
			file.Close();
			var serializer = new Serializer();
			OnLoadMesh(serializer.Decode(buffer));
		
		}
		else Gateway.GetSender().Call("MyObject", "LoadMesh", targetFileName, OnLoadMesh);
	}
	
	/// <summary>
	/// A null result clears the mesh. Any other object that is not a Mesh makes the cast throw.
	/// </summary>
	private void OnLoadMesh(object inData)
	{
		target.GetComponent<MeshFilter>().sharedMesh = (Mesh)inData;
	}
	
	#endregion
}
