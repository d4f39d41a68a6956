using System.Collections.Generic;

namespace ULIB.Models
{
	/// <summary>
	/// A menu point under its parent point; running it runs its own commands and the kept commands
	/// that commandIds name.
	/// </summary>
	public class UMenu
	{
		public int id;
		public int parent;
		public string label = "";
		public List<int> commandIds = new List<int>();
		public List<UCommand> commands = new List<UCommand>();
	}
}
