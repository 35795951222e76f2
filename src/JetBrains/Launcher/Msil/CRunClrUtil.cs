/*
 * Reflection steps for reaching a managed entry point: load an assembly by display name or by file
 * path, find a type by name ignoring case, then find a static method. Each step throws instead of
 * returning null, so a caller can chain them without checks.
 */
using System;
using System.IO;
using System.Reflection;
namespace JetBrains.Launcher.Msil
{
	internal static class CRunClrUtil
	{
		public static MethodInfo GetStaticMethod(Type oType, string sMethodName)
		{
			// Both public and non-public statics are found. If several overloads share this name,
			// GetMethod throws rather than picking one.
			MethodInfo method = oType.GetMethod(sMethodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (method == null)
			{
				throw new MissingMemberException(oType.FullName, sMethodName);
			}
			return method;
		}
		public static Type GetType(Assembly oAssembly, string sClassName)
		{
			// throwOnError and ignoreCase are both true, so a missing type raises
			// TypeLoadException instead of returning null.
			return oAssembly.GetType(sClassName, true, true);
		}
		public static Assembly LoadAssembly(AppDomain oAppDomain, string sAssemblyName)
		{
            Assembly assembly = oAppDomain.Load(new AssemblyName(sAssemblyName));
			if (assembly == null)
			{
				throw new FileLoadException(string.Format("The assembly “{0}” could not be loaded by its name.", sAssemblyName));
			}
			return assembly;
		}
		public static Assembly LoadAssemblyFromFile(AppDomain oAppDomain, string sAssemblyFile)
		{
			// Assembly.LoadFrom always loads into the calling domain, so only the current domain
			// can be honored.
			if (oAppDomain != AppDomain.CurrentDomain)
			{
				throw new NotSupportedException("Loading into another appdoman not implemented yet.");
			}
			Assembly assembly = Assembly.LoadFrom(sAssemblyFile);
			if (assembly == null)
			{
				throw new FileLoadException(string.Format("The assembly “{0}” could not be loaded by its file path.", sAssemblyFile));
			}
			return assembly;
		}
	}
}
