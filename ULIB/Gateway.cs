namespace ULIB
{
	/// <summary>
	/// Where remote calls go: Init joins the server's URL, path and script name into Gate.
	/// </summary>
	public static class Gateway
	{
		public static string Gate { get; private set; }
		/// <summary>Sent with each call.</summary>
		public static string SESSIONID = string.Empty;
		/// <summary>When true each call and its reply are logged.</summary>
		public static bool Debug;

		public static void Init(string serverUrl, string path, string name)
		{
			Gate = serverUrl.TrimEnd('/') + "/" + path.Trim('/') + "/" + name;
		}

		public static RemoteObject GetSender()
		{
			return new WWWObject();
		}
	}
}
