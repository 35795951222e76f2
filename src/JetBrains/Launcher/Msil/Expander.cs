/*
 * Unpacks the product content zip embedded in the launcher into a cache folder under the system
 * temp directory and returns that folder, or null on failure. ExpandIfNeeded first indexes the
 * files already cached by relative path, length and UTC write time, then passes each non-directory
 * entry through ParseEncodedFileName, which strips a ".(PCFAction ...)" marker to get the target
 * path and action flags. Each written file is stamped with the launcher's own write time, so an
 * unchanged launcher rewrites nothing on later runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

// ReSharper disable InconsistentNaming

namespace JetBrains.Launcher.Msil
{
  internal static partial class Expander
  {
    private static readonly string CONTENT_FOLDER_CACHE_NAME = "ProductContentCache";

    [Flags]
    private enum ExpansionFlags
    {
      SaveFile   = 0x01,
      ExpandNuget = 0x02,
      Gallery = 0x04
    }

    private struct LengthAndStamp
    {
      public long Length;
      public DateTime Stamp;
    }

    private struct NameAndFlags
    {
      public ExpansionFlags ExpansionFlags;
      public string Name;
    }

    /// <summary>
    /// Returns null when the temp path, the content resource or any entry's expansion fails; the
    /// cache folder is created before the resource is checked, so it may exist even then.
    /// </summary>
    public static DirectoryInfo ExpandIfNeeded(CEnvironment env)
    {
      var diContentRoot = GetContentFolderPath(env);
      if (diContentRoot == null) return null;
      diContentRoot.Create();

      // Keys are paths relative to the cache root, compared case-insensitively, as are the target
      // names checked against them.
      IDictionary<string, LengthAndStamp> mapFileProps =
        new Dictionary<string, LengthAndStamp>(StringComparer.InvariantCultureIgnoreCase);
      // Trailing separators are trimmed so the cut below lands on the separator before the
      // relative part: base C:\T\Cache\AB and file C:\T\Cache\AB\lib\x.dll give lib\x.dll.
      string sBaseFolder = diContentRoot.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      var sBaseFolderLength = sBaseFolder.Length;
      foreach (var fiExpandedFile in diContentRoot.EnumerateFiles("*", SearchOption.AllDirectories))
      {
        string sFullPath = fiExpandedFile.FullName; //C:/Foo/Bar/Abcd
        if (!sFullPath.StartsWith(sBaseFolder, StringComparison.InvariantCultureIgnoreCase))
        {
          Message.ShowError(
            string.Format("The file path “{0}” under the directory “{1}” does not start with its name.", sFullPath, sBaseFolder));
          continue;
        }
        string sRelative = sFullPath.Remove(0, sBaseFolderLength).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        mapFileProps[sRelative] = new LengthAndStamp {Length = fiExpandedFile.Length, Stamp = fiExpandedFile.LastWriteTimeUtc};
      }

      // A cached file counts as current only while the launcher executable keeps the write time it
      // had when the file was written.
      var stampExpected = File.GetLastWriteTimeUtc(env.OwnPath);

      using (var stream = TryGetProductContentResource(env))
      {
        if (stream == null)
          return null;

        using (var zipfile = new ZipFile(stream))
        {
          var usedFiles = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
          foreach (ZipEntry zentry in zipfile)
          {
            if (!zentry.IsDirectory)
            {
              // One failed entry abandons the whole expansion, and the caller sees null.
              if (!ExpandIfNeeded_ContentEntry(zentry, zipfile, diContentRoot, 
                                               usedFiles, mapFileProps,
                                               stampExpected)) return null;
            }
          }
        }
      }

      return diContentRoot;
    }

    private static bool ExpandIfNeeded_ContentEntry(ZipEntry zentry, ZipFile zipfile, DirectoryInfo diBase,
                                                    HashSet<string> hashUsedFilesRel, IDictionary<string, LengthAndStamp> mapFileProps,
                                                    DateTime stampExpected)
    {
      // A name without a marker comes back with no flags, so that entry is neither saved nor
      // expanded.
      NameAndFlags nameAndFlags = ParseEncodedFileName(zentry.Name);

      if ((nameAndFlags.ExpansionFlags & ExpansionFlags.SaveFile) != 0)
      {
        var sFileRel = nameAndFlags.Name;
        if (!ExpandIfNeeded_ContentEntry_SaveFile(zentry, zipfile, diBase, sFileRel,
                                                  hashUsedFilesRel, mapFileProps,
                                                  stampExpected)) return false;
      }
      if ((nameAndFlags.ExpansionFlags & ExpansionFlags.ExpandNuget) != 0)
      {
        if (!ExpandIfNeeded_ContentEntry_ExpandNuget(zentry, zipfile, diBase, nameAndFlags.Name, zentry, hashUsedFilesRel))
          return false;
      }

      return true;
    }

    /// <summary>
    /// Returns false only when writing throws; a duplicate target is reported and returns true, so
    /// only the first entry aimed at that path is written.
    /// </summary>
    private static bool ExpandIfNeeded_ContentEntry_SaveFile(ZipEntry zentry, ZipFile zipfile, DirectoryInfo diBase, string sFileRel,
                                                             HashSet<string> hashUsedFiles, 
                                                             IDictionary<string, LengthAndStamp> mapFileProps,
                                                             DateTime stampExpected)
    {
      if (!hashUsedFiles.Add(sFileRel))
      {
        Message.ShowError(
          string.Format("Error expanding the product content pack. The file name “{0}” is targeted by more than one product content file.",
                        sFileRel));
        return true;
      }

      LengthAndStamp lenStamp;
      // Size is the entry's uncompressed length; both length and stamp must match, so a file
      // modified afterwards, or left by a launcher executable with another write time, is
      // rewritten.
      if (mapFileProps.TryGetValue(sFileRel, out lenStamp) && lenStamp.Length == zentry.Size && lenStamp.Stamp == stampExpected) // stamp is UTC
      {
        return true; // Already expanded and timestamped
      }

      try
      {
        var fi = new FileInfo(Path.Combine(diBase.FullName, sFileRel));
        fi.Directory?.Create();

        // FileMode.Create truncates any existing file, and the share flags let other handles read,
        // write or delete it during the copy.
        using (var fsDest = fi.Open(FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete))
        using (var streamInput = zipfile.GetInputStream(zentry))
          streamInput.CopyTo(fsDest);

        // Set only after the write streams are disposed, giving the stamp that the check above
        // compares on the next run.
        fi.LastWriteTimeUtc = stampExpected;
      }
      catch (Exception ex)
      {
        Message.ShowError(string.Format("Could not write out the product content file “{0}”. {1}", sFileRel, ex.Message));
        return false;
      }
      return true;
    }

    private static DirectoryInfo GetContentFolderPath(CEnvironment env)
    {
      var wsTempFolderPath = Path.GetTempPath();
      if (string.IsNullOrEmpty(wsTempFolderPath))
      {
        Message.ShowError("Could not get the TEMP folder path.");
        return null;
      }

      // The identity is only 8 bytes.
      var identityBytes = new byte[8];
      using (var identityStream = env.ResourceValues.TryGetResourceStream(ResourceValues.IDR_IDENTITY))
        identityStream?.Read(identityBytes, 0, identityBytes.Length);
      // BitConverter yields pairs such as 01-AB-…; removing the dashes leaves 16 hex digits for
      // the 8 bytes.
      var wsIdentity = BitConverter.ToString(identityBytes).Replace("-", "");

      wsTempFolderPath = Path.Combine(wsTempFolderPath, env.CompanyName);
      wsTempFolderPath = Path.Combine(wsTempFolderPath, env.ProductName);

      var strVersionFolderBasename = "v" + env.ProductVersion.ToString(2);
      wsTempFolderPath = Path.Combine(wsTempFolderPath, strVersionFolderBasename);

      wsTempFolderPath = Path.Combine(wsTempFolderPath, CONTENT_FOLDER_CACHE_NAME);

      wsTempFolderPath = Path.Combine(wsTempFolderPath, wsIdentity);
      Directory.CreateDirectory(wsTempFolderPath);
      return new DirectoryInfo(wsTempFolderPath);
    }

    // Parses a name of the form “foo/bar/.(PCFAction Flag1 Flag2).Zoo/Moo”.
    // A name of the form “foo/bar/.(PCFAction).Zoo/Moo” carries no flags.
    private static NameAndFlags ParseEncodedFileName(string wsPathName)
    {
      wsPathName = wsPathName.Replace('/', '\\'); // make comparisions and searches easy

      const string formatA = ".(PCFAction";
      int iFormatA = wsPathName.IndexOf(formatA, StringComparison.Ordinal);
      if (iFormatA < 0)
        return new NameAndFlags { Name = wsPathName };

      const string formatB = ".(PCFAction).";
      int iFormatB = wsPathName.IndexOf(formatB, StringComparison.Ordinal);
      if (iFormatB >= 0)
      {
        // Removes ".(PCFAction)" but keeps the dot after it, so foo/bar/.(PCFAction).Zoo/Moo
        // becomes foo\bar\.Zoo\Moo with no flags.
        string sName = wsPathName.Remove(iFormatB, formatB.Length - 1);
        return new NameAndFlags {Name = sName};
      }

      // Without a closing ")." the name is returned unchanged and unflagged.
      int iFormatA_End = wsPathName.IndexOf(").", iFormatA, StringComparison.Ordinal);
      if (iFormatA_End < 0)
        return new NameAndFlags { Name = wsPathName };

      // Takes the text between ".(PCFAction" and ")": for ".(PCFAction SaveFile ExpandNuget)." it
      // is " SaveFile ExpandNuget", whose leading space yields the empty piece skipped below.
      string sFlags = wsPathName.Substring(iFormatA + formatA.Length, iFormatA_End - (iFormatA + formatA.Length));

      ExpansionFlags flags = 0;
      foreach (var wsFlag in sFlags.Split(' '))
      {
        if (wsFlag.Length == 0)
          continue;

        ExpansionFlags oneFlag;
        // Parsing is case-sensitive; an unknown flag is reported and ignored while the others
        // still apply.
        if (!Enum.TryParse(wsFlag, false, out oneFlag))
        // This mechanism is sufficient because all values in the flag set are actually a single bit.
        {
          Message.ShowError("Cannot parse the PCFAction encoded file name “" + wsPathName + "”. Unknown flag value “" + wsFlag +
                            "”.");
          continue;
        }
        flags |= oneFlag;
      }

      // Cuts from the marker's dot through ")", keeping the following dot, as in the flagless case
      // above.
      var sOurName = wsPathName.Remove(iFormatA, iFormatA_End + 1 - iFormatA);

      return new NameAndFlags { Name = sOurName, ExpansionFlags = flags };
    }

    /// <summary>
    /// The caller owns the returned stream; ExpandIfNeeded disposes it in its using block.
    /// </summary>
    private static Stream TryGetProductContentResource(CEnvironment env) => env.ResourceValues.TryGetResourceStream(ResourceValues.IDR_PRODUCT_CONTENT);
  }
}
