/*
 * Loads an assembly, finds a named class and static method, invokes it and converts its return
 * value into a uint status. Deriving from MarshalByRefObject lets an instance be called across
 * application domains.
 */
using System;
using System.Globalization;
using System.Reflection;
namespace JetBrains.Launcher.Msil
{
	public class EntrywayInvokeManaged : MarshalByRefObject
	{
		public uint InvokeManagedMethod(string sAssemblyName, string sAssemblyFile, string sClassName, string sMethodName)
		{
            // A non-blank assembly name wins, and the file path is used only when the name is
            // blank.
            Assembly assembly = string.IsNullOrWhiteSpace(sAssemblyName) ? CRunClrUtil.LoadAssemblyFromFile(AppDomain.CurrentDomain, sAssemblyFile) : CRunClrUtil.LoadAssembly(AppDomain.CurrentDomain, sAssemblyName);
            Type type = CRunClrUtil.GetType(assembly, sClassName);
			MethodInfo staticMethod = CRunClrUtil.GetStaticMethod(type, sMethodName);
			// Any method with parameters gets exactly one argument, 0UL, and Invoke throws if that
			// parameter cannot take a ulong.
			object[] args = (staticMethod.GetParameters().Length == 0) ? new object[0] : new object[]
			{
				0ul
			};
			object result = staticMethod.Invoke(null, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, args, CultureInfo.InvariantCulture);
			if (result == null || result == Missing.Value)
			{
				return Constants.S_OK;
			}
			if (result is uint)
			{
				return (uint)result;
			}
			// An int keeps its bits, so -1 becomes 0xFFFFFFFF. Other types go through
			// Convert.ToUInt32, which throws for negative or too-large values.
			if (result is int)
			{
				return (uint)((int)result);
			}
			return Convert.ToUInt32(result);
		}
	}
}
