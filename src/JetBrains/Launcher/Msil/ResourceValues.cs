/*
 * Reads resources kept as entries of a zip archive inside the file at ownpath, opened once in the
 * constructor. TryGetResourceStream maps a numeric id to an entry name, and TryGetResourceString
 * reads that entry as UTF-16 text; the constructor uses it to load the raw product name, company
 * name and four-part version.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
// ReSharper disable CommentTypo
// ReSharper disable InconsistentNaming
// ReSharper disable StringLiteralTypo

namespace JetBrains.Launcher.Msil
{
  [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
  [SuppressMessage("ReSharper", "UnusedMember.Global")]
  public class ResourceValues
  {
    public static readonly uint IDR_PRODUCT_CONTENT = 666;
    public static readonly uint RT_RCDATA = 10;
    public static readonly uint IDB_SPLASH = 129;
    public static readonly uint IDR_PRODUCT_NAME = 8766;
    public static readonly uint IDR_COMPANY_NAME = 8767;
    public static readonly uint IDR_PRODUCT_VERSION_4 = 8765;
    public static readonly uint IDR_IDENTITY = 8770;
    public static readonly uint IDR_STUFFED_COMMAND_LINE = 8768;

    public static readonly uint IDR_PRODUCT_VERSION_SEMANTIC = 8769;

    [DllImport("kernel32.dll", ExactSpelling=true, CharSet=CharSet.Unicode, SetLastError=true)]
    public static extern unsafe uint GetModuleFileNameW(void* hModule, char* lpFilename, uint nSize);

    /// <summary>
    /// Stays null when ownpath is empty or holds no zip archive, and every lookup then returns
    /// null.
    /// </summary>
    private readonly ZipFile _resources;
    public readonly string RawCompanyName;
    public readonly string RawProductName;
    public readonly Version RawProductVersion;

    public ResourceValues(string ownpath)
    {
      if (!string.IsNullOrEmpty(ownpath))
      {
        try
        {
          _resources = new ZipFile(ownpath);
        }
        catch (ZipException)
        {
          // No resource archive is appended to the file: there are no resources
        }
      }

      RawProductName = TryGetResourceString(IDR_PRODUCT_NAME);
      RawCompanyName = TryGetResourceString(IDR_COMPANY_NAME);

      var wsProductVersion_4 = TryGetResourceString(IDR_PRODUCT_VERSION_4);
      if (!string.IsNullOrEmpty(wsProductVersion_4))
      {
        // Version.Parse throws on a malformed string, so a bad version resource makes construction
        // fail.
        RawProductVersion = Version.Parse(wsProductVersion_4);
      }
    }
    /// <remarks>
    /// The caller must close the returned Stream.
    /// </remarks>
    public Stream TryGetResourceStream(uint id)
    {
      if (_resources == null) return null;
      // For id 8770 the name is Resources/#10/#8770, with RT_RCDATA supplying the middle segment;
      // the lookup below ignores case.
      var sname = string.Format("Resources/{0}/{1}", MakeIntResource(RT_RCDATA), MakeIntResource(id));
      var entryIndex = _resources.FindEntry(sname, true);
      if (entryIndex < 0) return null;
      return _resources.GetInputStream(entryIndex);
    }

    /// <remarks>
    /// Caller does not need to manage the stream.
    /// </remarks>
    public string TryGetResourceString(uint id)
    {
      using (var stream = TryGetResourceStream(id))
      {
        if (stream == null) return null;

        // The whole entry is decoded as UTF-16 little-endian text.
        using (var reader = new StreamReader(stream, Encoding.Unicode))
          return reader.ReadToEnd();
      }
    }

    private static string MakeIntResource(uint id)
    {
      // Formats an id as # followed by its decimal value, so 666 becomes #666.
      return string.Format("#{0}", id);
    }
  }
}
