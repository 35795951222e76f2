using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

// ReSharper disable InconsistentNaming

namespace JetBrains.Launcher.Msil
{
  internal static partial class Expander
  {
    // Writes the files of a NuGet package entry into a folder named as the package file without its extension,
    // e.g. “Packages\Foo.1.0.0.nupkg” gets its “lib/net45/Foo.dll” at “Packages\Foo.1.0.0\lib\net45\Foo.dll”.
    private static bool ExpandIfNeeded_ContentEntry_ExpandNuget(ZipEntry zentry, ZipFile zipfile, DirectoryInfo diBase, string sPackageRel,
                                                                ZipEntry zentryPackage, HashSet<string> hashUsedFiles)
    {
      var sFolderRel = Path.ChangeExtension(sPackageRel, null);
      var sFileRel = sPackageRel;
      try
      {
        // A deflated entry's stream cannot seek, and ZipFile needs one
        var streamPackage = new MemoryStream();
        using (var streamInput = zipfile.GetInputStream(zentry))
          streamInput.CopyTo(streamPackage);

        using (var zipPackage = new ZipFile(streamPackage))
        {
          foreach (ZipEntry zentryFile in zipPackage)
          {
            if (zentryFile.IsDirectory)
              continue;

            sFileRel = sFolderRel + "\\" + zentryFile.Name.Replace('/', '\\');
            if (!hashUsedFiles.Add(sFileRel))
            {
              Message.ShowError(
                string.Format("Error expanding the product content pack. The file name “{0}” is targeted by more than one product content file.",
                              sFileRel));
              continue;
            }

            var fi = new FileInfo(Path.Combine(diBase.FullName, sFileRel));
            fi.Directory?.Create();

            using (var fsDest = fi.Open(FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete))
            using (var streamFile = zipPackage.GetInputStream(zentryFile))
              streamFile.CopyTo(fsDest);
          }
        }
      }
      catch (Exception ex)
      {
        // Names the package when it cannot be read, else the file that cannot be written
        Message.ShowError(string.Format("Could not expand the NuGet package file “{0}”. {1}", sFileRel, ex.Message));
        return false;
      }
      return true;
    }
  }
}
