using System;

namespace ULIB
{
	/// <summary>
	/// Calls a function of a module on the game server; the callback takes the decoded reply. The
	/// module is a name, or an object whose class name is the module.
	/// </summary>
	public abstract class RemoteObject
	{
		public void Call(object module, string function, object parameter, Action<object> callback = null)
		{
			Send(module as string ?? module.GetType().Name, function, parameter, callback);
		}

		protected abstract void Send(string module, string function, object parameter, Action<object> callback);
	}
}
