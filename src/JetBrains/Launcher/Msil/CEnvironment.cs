/*
 * Gathers the launcher's run context: the full local path of its own executable, the resource
 * values read from that file, the parsed command line, and company, product and version names with
 * fallbacks when the resources lack them. The order matters, because the path is needed to read
 * the resources and the resources are needed to build the command line from stuffed arguments.
 */
using System;
using System.IO;
using System.Reflection;
namespace JetBrains.Launcher.Msil
{
	internal class CEnvironment
	{
		public readonly CommandLine CommandLine;
		public readonly string CompanyAndProductName;
		public readonly string CompanyName;
		public readonly string OwnPath;
		public readonly string ProductName;
		public readonly Version ProductVersion;
		public ResourceValues ResourceValues;
		public CEnvironment(string[] realCommandLine)
		{
			try
			{
				// EscapedCodeBase is a file URI and LocalPath turns it back into a file system
				// path. Any failure in this block is rethrown with a message naming the step.
				Uri address = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase, UriKind.Absolute);
				string localPath = address.LocalPath;
				if (string.IsNullOrEmpty(localPath))
				{
					throw new NullReferenceException();
				}
				localPath = Path.GetFullPath(localPath);
				if (string.IsNullOrEmpty(localPath))
				{
					throw new NullReferenceException();
				}
				this.OwnPath = localPath;
			}
			catch (Exception ex)
			{
				throw new Exception("Could not determine the file path to the entry point executable file. " + ex.Message, ex);
			}
			this.ResourceValues = new ResourceValues(this.OwnPath);
			this.CommandLine = new CommandLine(realCommandLine, this.ResourceValues);
			this.CompanyName = (this.ResourceValues.RawCompanyName ?? "JetBrains");
			this.ProductName = (this.ResourceValues.RawProductName ?? "Launcher");
			this.ProductVersion = (this.ResourceValues.RawProductVersion ?? new Version(1, 0, 0, 0));
			this.CompanyAndProductName = this.CompanyName + " " + this.ProductName;
		}
	}
}
