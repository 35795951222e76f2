/*
 * Collects launcher switches of the form /Launcher::Name:Value or -Launcher::Name:Value. It reads
 * the real arguments first and then, unless NoStuffedCmdline was given there, a UTF-16 resource
 * embedded in the executable. Arguments without the Launcher namespace are ignored. Both sources
 * append to one list and lookups return the first match, so a switch on the real command line wins
 * over the same switch in the resource. Names and namespaces compare case-insensitively under the
 * invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
namespace JetBrains.Launcher.Msil
{
	internal class CommandLine
	{
		public static readonly string CMDLINE_NAME_ASSEMBLY_FILE = "AssemblyFile";
		public static readonly string CMDLINE_NAME_ASSEMBLY_NAME = "AssemblyName";
		public static readonly string CMDLINE_NAME_CLASS_NAME = "ClassName";
		public static readonly string CMDLINE_NAME_DEBUGFORCECLR2 = "DebugForceClr2";
		public static readonly string CMDLINE_NAME_METHOD_NAME = "MethodName";
		public static readonly string CMDLINE_NAME_MODE = "Mode";
		public static readonly string CMDLINE_NAME_NETFXCLIENTPROFILE = "NetfxClientProfile";
		public static readonly string CMDLINE_NAME_NETFXREQUIREDVERSION = "NetfxRequiredVersion";
		public static readonly string CMDLINE_NAME_NO_STUFFED_CMDLINE = "NoStuffedCmdline";
		public static readonly string CMDLINE_NAME_NOINTERACTIVE = "NonInteractive";
		public static readonly string CMDLINE_NAME_NOSPLASH = "NoSplash";
		public static readonly string CMDLINE_NAME_TARGET = "Target";
		public static readonly string CMDLINE_NAME_WAITFORANYKEY = "WaitForAnyKey";
		/// <summary>
		/// This is the only namespace TryParseLauncherArg accepts and stores, so every key carries
		/// this value.
		/// </summary>
		public static readonly string CMDLINE_NAMESPACE_LAUNCHER = "Launcher";
		public static readonly string CMDLINE_VALUE_MODE_INVOKE_METHOD = "InvokeMethod";
		public static readonly string CMDLINE_VALUE_NATIVE_DLIB_TARGET = "NativeDynamicLibrary";
		public static readonly string CMDLINE_VALUE_NATIVE_EXEC_TARGET = "NativeExecutable";
		public static readonly string CMDLINE_VALUE_NATIVE_SLIB_TARGET = "NativeStaticLibrary";
		public static readonly string CMDLINE_VALUE_TARGET_ASSEMBLY = "Assembly";
		/// <summary>
		/// Keys are kept in arrival order with duplicates included, and FindValue returns the
		/// earliest one.
		/// </summary>
		private readonly IList<CommandKey> _commandkeys = new List<CommandKey>();
		public CommandLine(string[] argsRealCommandLine, ResourceValues resourcer)
		{
			if (resourcer == null)
			{
				throw new ArgumentNullException("resourcer");
			}
			if (argsRealCommandLine != null)
			{
				this.FillCommandLineArgs(argsRealCommandLine);
			}
			// Only switches parsed from the real arguments can suppress the resource, because the
			// stuffed list has not been read yet. When the argument array is null nothing is
			// parsed, so the resource is always read in that case.
			if (!this.ContainsKey(CMDLINE_NAMESPACE_LAUNCHER, CMDLINE_NAME_NO_STUFFED_CMDLINE))
			{
				string[] argsFromStuffedCommandLine = this.GetArgsFromStuffedCommandLine(resourcer);
				this.FillCommandLineArgs(argsFromStuffedCommandLine);
			}
		}
		/// <summary>
		/// Returns null when the switch is absent and an empty string when it was given without a
		/// colon value, so callers can tell a bare flag from a missing one.
		/// </summary>
		public string FindValue(string @namespace, string name)
		{
			foreach (CommandKey key in this._commandkeys)
			{
				if (string.Equals(key.Namespace, @namespace, StringComparison.InvariantCultureIgnoreCase) && string.Equals(key.Name, name, StringComparison.InvariantCultureIgnoreCase))
				{
					return key.Value;
				}
			}
			return null;
		}
		private bool ContainsKey(string ns, string name)
		{
			foreach (CommandKey key in this._commandkeys)
			{
				if (string.Equals(key.Namespace, ns, StringComparison.InvariantCultureIgnoreCase) && string.Equals(key.Name, name, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
		private void FillCommandLineArgs(string[] args)
		{
			foreach (string arg in args)
			{
				CommandKey? commandKey = TryParseLauncherArg(arg);
				if (commandKey.HasValue)
				{
					this._commandkeys.Add(commandKey.Value);
				}
			}
		}
		private unsafe string[] GetArgsFromStuffedCommandLine(ResourceValues resourcer)
		{
			string[] args = null;
			using (Stream stream = resourcer.TryGetResourceStream(ResourceValues.IDR_STUFFED_COMMAND_LINE))
			{
				if (stream != null)
				{
					// Each UTF-16 char takes two bytes, so an odd length cannot be split into
					// chars, and an empty resource has no terminator.
					if (stream.Length % 2 != 0 || stream.Length == 0)
					{
						Message.ShowError("Cannot read the stuffed command line. The resource size is expected to hold a whole number of UTF16 chars.");
						args = new string[0];
					}
					else
					{
						byte[] bytes = new byte[stream.Length];
						stream.Read(bytes, 0, bytes.Length);
						fixed (byte* pBytes = bytes)
						{
							char* pChar = (char*)pBytes;
							char* pEnd = (char*)(pBytes + bytes.Length);
							// The last char must be zero so that the scan below, which stops at
							// each zero char, never runs past the buffer.
							if (pEnd[-1] != '\0')
							{
								Message.ShowError("Cannot read the stuffed command line. The resource is expected to be zero-char-terminated.");
								args = new string[0];
							}
							else
							{
								List<string> list = new List<string>();
								// Reads zero-separated strings in turn. Bytes holding A\0B\0 give
								// four chars: the loop reads A and skips two chars, then reads B
								// and skips two, and ends with [A, B]. Two zero chars in a row
								// yield an empty string, which parsing later drops.
								while (pChar < pEnd)
								{
									string arg = new string(pChar);
									pChar += arg.Length + 1;
									list.Add(arg);
								}
								args = list.ToArray();
							}
						}
					}
				}
				else
				{
					// A missing resource is not an error; it adds no switches.
					args = new string[0];
				}
			}
			return args;
		}
		/// <summary>
		/// Returns null for anything not starting with / or - followed by Launcher:: in any case.
		/// The name runs to the first colon after the double colon and the value is the rest. So
		/// /Launcher::Mode:InvokeMethod gives Mode and InvokeMethod, -launcher::NoSplash gives
		/// NoSplash with an empty value, and any later colons stay in the value.
		/// </summary>
		private static CommandKey? TryParseLauncherArg(string arg)
		{
			if (string.IsNullOrWhiteSpace(arg))
			{
				return null;
			}
			int iPos = 0;
			if (arg[iPos] != '/' && arg[iPos] != '-')
			{
				return null;
			}
			iPos++;
			// The length checks before each Compare keep the index and count inside arg.
			if (arg.Length < iPos + CMDLINE_NAMESPACE_LAUNCHER.Length)
			{
				return null;
			}
			if (CultureInfo.InvariantCulture.CompareInfo.Compare(arg, iPos, CMDLINE_NAMESPACE_LAUNCHER.Length, CMDLINE_NAMESPACE_LAUNCHER, 0, CMDLINE_NAMESPACE_LAUNCHER.Length, CompareOptions.IgnoreCase) != 0)
			{
				return null;
			}
			iPos += CMDLINE_NAMESPACE_LAUNCHER.Length;
			if (arg.Length < iPos + 2)
			{
				return null;
			}
			if (CultureInfo.InvariantCulture.CompareInfo.Compare(arg, iPos, 2, "::", 0, 2, CompareOptions.IgnoreCase) != 0)
			{
				return null;
			}
			iPos += 2;
			int iColon = arg.IndexOf(':', iPos);
			if (iColon < 0)
			{
				return new CommandKey
				{
					Namespace = CMDLINE_NAMESPACE_LAUNCHER,
					Name = arg.Substring(iPos),
					Value = ""
				};
			}
			return new CommandKey
			{
				Namespace = CMDLINE_NAMESPACE_LAUNCHER,
				Name = arg.Substring(iPos, iColon - iPos),
				Value = arg.Substring(iColon + 1)
			};
		}
		private struct CommandKey
		{
			public string Name;
			public string Namespace;
			public string Value;
			/// <summary>
			/// Rebuilds the switch text, for example /Launcher::Mode:InvokeMethod.
			/// </summary>
			public override string ToString()
			{
				return string.Format("/{0}::{1}:{2}", this.Namespace, this.Name, this.Value);
			}
		}
	}
}
