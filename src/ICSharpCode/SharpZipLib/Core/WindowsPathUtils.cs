/*
 * Strips the root from a Windows-style path, either a drive prefix such as C: or C:\ or a UNC
 * server-and-share prefix, and leaves other paths as they are.
 */
namespace ICSharpCode.SharpZipLib.Core
{
	public abstract class WindowsPathUtils
	{
		internal WindowsPathUtils()
		{
		}
		public static string DropPathRoot(string path)
		{
			string result = path;
			if (!string.IsNullOrEmpty(path))
			{
				if (path[0] == '\\' || path[0] == '/')
				{
					if (path.Length > 1 && (path[1] == '\\' || path[1] == '/'))
					{
						int index = 2;
						int elements = 2;
						// The loop stops at the second separator after the leading pair. For
						// \\srv\sh\x it stops with index at 8, which becomes 9 after the increment,
						// so the result is x.
						while (index < path.Length && ((path[index] != '\\' && path[index] != '/') || --elements > 0))
						{
							index++;
						}
						index++;
						if (index < path.Length)
						{
							result = path.Substring(index);
						}
						else
						{
							result = "";
						}
					}
				}
				else if (path.Length > 1 && path[1] == ':')
				{
					int dropCount = 2;
					if (path.Length > 2 && (path[2] == '\\' || path[2] == '/'))
					{
						dropCount++;
					}
					// C:\dir drops three chars to give dir, and C:dir drops two to give dir.
					result = result.Remove(0, dropCount);
				}
			}
			return result;
		}
	}
}
