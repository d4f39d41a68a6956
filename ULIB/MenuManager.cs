using System;
using System.Collections.Generic;
using System.Linq;
using ULIB.Models;

namespace ULIB
{
	/// <summary>
	/// The menu points by id, and the point whose points are shown now (Index, 0 at the top).
	/// </summary>
	public class MenuManager
	{
		public static readonly MenuManager Instance = new MenuManager();
		private static Dictionary<int, UMenu> _menu = new Dictionary<int, UMenu>();
		private static int _index;

		public static event Action<int> OnChangeMenu;
		public static event Action<int> OnChangeIndex;

		private MenuManager() { }

		public static MenuManager GetInstance()
		{
			return Instance;
		}

		/// <summary>Setting it shows that point's points; a menu command can set it to go back.</summary>
		public static int Index
		{
			get { return _index; }
			set
			{
				_index = value;
				if (OnChangeIndex != null) OnChangeIndex(value);
			}
		}

		/// <summary>All points; setting it replaces them and shows the top.</summary>
		public static Dictionary<int, UMenu> Menu
		{
			get { return _menu; }
			set
			{
				_menu = new Dictionary<int, UMenu>();
				_index = 0;
				AddPoints(value, true);
			}
		}

		/// <summary>Adds the points; where an id is taken, replace says whether the new point takes its place.</summary>
		public static void AddPoints(Dictionary<int, UMenu> points, bool replace)
		{
			foreach (KeyValuePair<int, UMenu> point in points)
				if (replace || !_menu.ContainsKey(point.Key)) _menu[point.Key] = point.Value;
			if (OnChangeMenu != null) OnChangeMenu(_index);
		}

		public static Dictionary<int, UMenu> GetMenu(int parent)
		{
			return _menu.Where(p => p.Value.parent == parent).ToDictionary(p => p.Key, p => p.Value);
		}

		public static Dictionary<int, UMenu> GetCurrentMenu()
		{
			return GetMenu(_index);
		}

		/// <summary>Runs the point's commands and the kept ones it names; a point with points under it is shown next.</summary>
		public static void Run(UMenu point)
		{
			CommandManager.Execute(point.commands);
			CommandManager.Execute(point.commandIds.Select(id => CommandManager.Commands[id]).ToList());
			if (_menu.Values.Any(p => p.parent == point.id)) Index = point.id;
		}
	}
}
