using System;
using System.Collections.Generic;
using System.Reflection;
using ULIB.Models;

namespace ULIB
{
	/// <summary>
	/// Runs commands on named targets: calls the method named member with the parameters, or sets
	/// the field or property named member to the value. Keeps commands by id for menu points.
	/// </summary>
	public static class CommandManager
	{
		private static readonly Dictionary<string, object> Targets = new Dictionary<string, object>();
		internal static readonly Dictionary<int, UCommand> Commands = new Dictionary<int, UCommand>();

		public static void AddTarget(string name, object target)
		{
			Targets[name] = target;
		}

		/// <summary>Keeps the commands by id; where an id is taken, replace says whether the new command takes its place.</summary>
		public static void AddCommands(Dictionary<int, UCommand> commands, bool replace)
		{
			foreach (KeyValuePair<int, UCommand> command in commands)
				if (replace || !Commands.ContainsKey(command.Key)) Commands[command.Key] = command.Value;
		}

		public static void Execute(List<UCommand> commands)
		{
			foreach (UCommand command in commands)
			{
				object target = Targets[command.target];
				Type type = target.GetType();
				MethodInfo method = type.GetMethod(command.member);
				FieldInfo field = type.GetField(command.member);
				PropertyInfo property = type.GetProperty(command.member);
				if (method != null) method.Invoke(target, command.parameters);
				else if (field != null) field.SetValue(target, command.value);
				else if (property != null) property.SetValue(target, command.value, null);
				else throw new MissingMemberException(type.Name, command.member);
			}
		}
	}
}
