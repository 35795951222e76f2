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
						int num = 2;
						int num2 = 2;
						// The loop stops at the second separator after the leading pair. For
						// \\srv\sh\x it stops with num at 8, which becomes 9 after the increment,
						// so the result is x.
						while (num < path.Length && ((path[num] != '\\' && path[num] != '/') || --num2 > 0))
						{
							num++;
						}
						num++;
						if (num < path.Length)
						{
							result = path.Substring(num);
						}
						else
						{
							result = "";
						}
					}
				}
				else if (path.Length > 1 && path[1] == ':')
				{
					int num2 = 2;
					if (path.Length > 2 && (path[2] == '\\' || path[2] == '/'))
					{
						num2++;
					}
					// C:\dir drops three chars to give dir, and C:dir drops two to give dir.
					result = result.Remove(0, num2);
				}
			}
			return result;
		}
	}
}
