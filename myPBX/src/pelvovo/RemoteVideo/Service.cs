/*
 * Holds a service type and a module name as settable strings. The parameterless constructor leaves
 * both null, and ToString prints both.
 */
using System;

namespace pelvovo.RemoteVideo
{
	public class Service
	{
		public string Type { get; set; }
		public string ModuleName { get; set; }

		public Service(string type, string moduleName)
		{
			Type = type;
			ModuleName = moduleName;
		}

		public Service()
			: this(null, null)
		{
		}

		public override string ToString()
		{
			return String.Format("Service(Type={0}, ModuleName={1})", Type, ModuleName);
		}
	}
}
