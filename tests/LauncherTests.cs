/*
 * Runs the launcher executable under mono as a child process and checks its exit code and standard
 * error for each kind of input. Stuffed copies are built by appending a zip of resources to the
 * exe bytes; each resource is a stored entry named after its id, with 8768 holding a
 * zero-terminated UTF-16 command line and 666 holding a content zip. Each test instance makes its
 * own temp folder, points TMPDIR at it and deletes it in Dispose. The last tests call the
 * StreamUtils, WindowsPathUtils and CompressionMethod of the launcher assembly through the extern
 * alias.
 */
extern alias launcher;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using StreamUtils = launcher::ICSharpCode.SharpZipLib.Core.StreamUtils;
using WindowsPathUtils = launcher::ICSharpCode.SharpZipLib.Core.WindowsPathUtils;
using LauncherCompressionMethod = launcher::ICSharpCode.SharpZipLib.Zip.CompressionMethod;

namespace Launcher.Tests
{
  // The static methods that the tests have the launcher invoke
  public static class Targets
  {
    // 42 when run in the Entryway domain, based at the folder that this assembly was loaded from
    private static int Entryway() => AppDomain.CurrentDomain.FriendlyName == "Entryway" &&
                                     Path.GetDirectoryName(typeof(Targets).Assembly.Location) == AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') ? 42 : 1;

    /// <summary>
    /// ProductIdentityNamesTheContentFolderAndTheDomain expects this name to come from resource
    /// 8766.
    /// </summary>
    private static int Widget() => AppDomain.CurrentDomain.SetupInformation.ApplicationName == "Widget" ? 42 : 1;
    /// <summary>
    /// Tests assert exit code 7 from this method, which this body gives for an n of 0.
    /// </summary>
    private static long Param(ulong n) => (long)n + 7;
    /// <summary>
    /// ReturnValueBecomesTheExitCode expects 255 from this, the low byte of -1.
    /// </summary>
    private static int Negative() => -1;
    private static void Void() {}
  }

  /// <summary>
  /// xUnit makes a new instance for each test and disposes it afterwards, so every test gets a
  /// fresh _temp.
  /// </summary>
  public class LauncherTests : IDisposable
  {
    private const string Mode = "/Launcher::Mode:InvokeMethod";
    /// <summary>
    /// The casing differs from Launcher.Tests.Targets, yet the tests still expect the methods to
    /// run.
    /// </summary>
    private const string Class = "/Launcher::ClassName:launcher.tests.TARGETS";
    private const string ByName = "/Launcher::AssemblyName:Launcher.Tests";
    private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    private static readonly string TestsFile = Path.Combine(Bin, "Launcher.Tests.dll");
    private static readonly string ByFile = "/Launcher::AssemblyFile:" + TestsFile;
    /// <summary>
    /// Both the stuffed exe and the pre-made Kept.txt in ContentRules get this time, and that test
    /// expects Kept.txt to be left as it is.
    /// </summary>
    private static readonly DateTime Stamp = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private readonly string _temp = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Guid.NewGuid().ToString("N"));
    private readonly string _content;

    public LauncherTests()
    {
      // The content folder the tests expect for stuffed copies that carry none of the identity
      // resources 8765, 8766, 8767 and 8770.
      _content = Path.Combine(_temp, "JetBrains/Launcher/v1.0/ProductContentCache/0000000000000000");
      Directory.CreateDirectory(_temp);
    }

    /// <summary>
    /// Recursive, so the stuffed exe, its SharpZipLib copy and any expanded content go too.
    /// </summary>
    public void Dispose() => Directory.Delete(_temp, true);

    // Runs the launcher under mono as its users do, as a stuffed copy when there are resources, with the temp folder in _temp
    private (int, string) Launch(byte[] resources, params string[] args)
    {
      var sExe = Path.Combine(Bin, "Launcher.exe");
      if (resources != null)
      {
        sExe = Path.Combine(_temp, "Product.exe");
        // The resource zip follows the unchanged exe bytes.
        File.WriteAllBytes(sExe, File.ReadAllBytes(Path.Combine(Bin, "Launcher.exe")).Concat(resources).ToArray());
        File.SetLastWriteTimeUtc(sExe, Stamp);
        // The stuffed copy runs from _temp, so the library is placed beside it as it sits beside
        // Launcher.exe in Bin.
        File.Copy(Path.Combine(Bin, "ICSharpCode.SharpZipLib.dll"), Path.Combine(_temp, "ICSharpCode.SharpZipLib.dll"), true);
      }
      // Each argument is quoted so that an empty one, as the "" cases pass, still reaches the
      // launcher as an argument.
      var psi = new ProcessStartInfo("mono", string.Join(" ", new[] {sExe}.Concat(args).Select(s => "\"" + s + "\"")))
      {
        UseShellExecute = false,
        RedirectStandardError = true
      };
      // Lets mono accept the backslash paths and case-insensitive names the launcher uses.
      psi.EnvironmentVariables["MONO_IOMAP"] = "all";
      // Mono takes Path.GetTempPath from TMPDIR, so the content cache lands under _temp.
      psi.EnvironmentVariables["TMPDIR"] = _temp;
      using (var process = Process.Start(psi))
      {
        // Reading stderr to the end before waiting keeps the child from blocking on a full pipe.
        var sError = process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, sError);
      }
    }

    // A zip with stored entries, as resources are
    private static byte[] Zip(params (string, byte[])[] entries)
    {
      var stream = new MemoryStream();
      using (var zip = new ZipOutputStream(stream))
        foreach (var (sName, data) in entries)
        {
          // Stored rather than deflated, matching how the launcher's resources are written.
          zip.PutNextEntry(new ZipEntry(sName) {CompressionMethod = CompressionMethod.Stored});
          zip.Write(data, 0, data.Length);
        }
      return stream.ToArray();
    }

    private static (string, byte[]) Res(uint id, byte[] data) => ("Resources/#10/#" + id, data);
    /// <summary>
    /// Encoding.Unicode.GetBytes writes UTF-16 without a byte order mark.
    /// </summary>
    private static (string, byte[]) Res(uint id, string s) => Res(id, Encoding.Unicode.GetBytes(s));
    /// <summary>
    /// Every argument, the last included, is followed by a zero char; the third StuffedCommandLine
    /// case leaves that terminator off.
    /// </summary>
    private static (string, byte[]) Cmd(params string[] args) => Res(8768, string.Concat(args.Select(s => s + "\0")));
    private static (string, byte[]) Content(params (string, byte[])[] entries) => Res(666, Zip(entries));

    [Fact]
    public void InvokesAMethodFromAnAssemblyFile()
    {
      Assert.Equal((42, ""), Launch(null, Mode, ByFile, Class, "/Launcher::MethodName:Entryway"));
    }

    [Fact]
    public void InvokesAMethodFromAnAssemblyName()
    {
      Assert.Equal((7, ""), Launch(null, Mode, ByName, Class, "/Launcher::MethodName:Param"));
    }

    [Theory]
    [InlineData("Negative", 255)]
    [InlineData("Void", 0)]
    public void ReturnValueBecomesTheExitCode(string sMethod, int nExitCode)
    {
      Assert.Equal((nExitCode, ""), Launch(null, Mode, ByFile, Class, "/Launcher::MethodName:" + sMethod));
    }

    [Fact]
    public void ReadsTheStuffedCommandLineAfterTheRealOne()
    {
      var resources = Zip(Cmd(Mode, ByFile, Class, "/Launcher::MethodName:Void"));
      // Exit code 7 means the real MethodName:Param, written in another case, wins over the
      // stuffed MethodName:Void, while the bare word and the /Other:: switch pass without any
      // error.
      Assert.Equal((7, ""), Launch(resources, "/launcher::METHODNAME:Param", "ignored", "/Other::MethodName:Void"));
    }

    [Theory]
    [InlineData(Mode + "\0", 0, "/Launcher::NoStuffedCmdline", "")]
    [InlineData(Mode + "\0", 1, "", "The resource size is expected to hold a whole number of UTF16 chars.")]
    [InlineData(Mode, 0, "", "The resource is expected to be zero-char-terminated.")]
    public void StuffedCommandLineLeftUnreadAddsNoSwitches(string sStuffed, int nCut, string sReal, string sMessage)
    {
      var stuffed = Encoding.Unicode.GetBytes(sStuffed);
      // With nCut 1 the last byte is dropped, e.g. Mode+"\0" loses half of its zero char and has
      // an odd length; with sMessage "" the Contains check always holds, so that case checks only
      // the exit code and the no-activity message.
      var (nExitCode, sError) = Launch(Zip(Res(8768, stuffed.Take(stuffed.Length - nCut).ToArray())), sReal);
      // Whatever keeps the stuffed line unread, Mode is never set, so the launcher has nothing to
      // run.
      Assert.Equal(87, nExitCode);
      Assert.Contains(sMessage, sError);
      Assert.Contains("The launcher has not been programed to execute any activity.", sError);
    }

    [Fact]
    public void ProductIdentityNamesTheContentFolderAndTheDomain()
    {
      var resources = Zip(Res(8767, "Acme"), Res(8766, "Widget"), Res(8765, "2.3.4.5"), Res(8770, new byte[] {1, 2, 3, 4, 5, 6, 7, 0xAB}),
                          Content(("Launcher.Tests.(PCFAction SaveFile).dll", File.ReadAllBytes(TestsFile))),
                          Cmd(Mode, ByName, Class, "/Launcher::MethodName:Widget"));
      Assert.Equal((42, ""), Launch(resources));
      Assert.True(File.Exists(Path.Combine(_temp, "Acme/Widget/v2.3/ProductContentCache/01020304050607AB/Launcher.Tests.dll")));
    }

    [Fact]
    public void SavesMarkedContentIntoTheDomainsBase()
    {
      var resources = Zip(Content(("Launcher.Tests.(PCFAction SaveFile).dll", File.ReadAllBytes(TestsFile)),
                                  ("Sub/Data.(PCFAction SaveFile).txt", Encoding.ASCII.GetBytes("data")),
                                  ("Plain.txt", Encoding.ASCII.GetBytes("plain"))),
                          Cmd(Mode, ByName, Class, "/Launcher::MethodName:Entryway"));
      Assert.Equal((42, ""), Launch(resources));
      // The "(PCFAction SaveFile)" marker is taken out of the name, and the folder inside the
      // entry name is created.
      Assert.Equal("data", File.ReadAllText(Path.Combine(_content, "Sub/Data.txt")));
      // An entry without a marker is not written.
      Assert.False(File.Exists(Path.Combine(_content, "Plain.txt")));
    }

    [Fact]
    public void ContentRules()
    {
      var sKept = Path.Combine(_content, "Kept.txt");
      Directory.CreateDirectory(_content);
      File.WriteAllText(sKept, "old!");
      File.SetLastWriteTimeUtc(sKept, Stamp);
      var text = Encoding.ASCII.GetBytes("new!");
      // Twice and TWICE differ only in case, so they target one file.
      var resources = Zip(Content(("Kept.(PCFAction SaveFile).txt", text), ("Flag.(PCFAction Bogus SaveFile).txt", text),
                                  ("Twice.(PCFAction SaveFile).txt", text), ("TWICE.(PCFAction SaveFile).txt", text)),
                          Cmd(Mode, ByFile, Class, "/Launcher::MethodName:Param"));
      var (nExitCode, sError) = Launch(resources);
      // Content errors are reported, but the method still runs.
      Assert.Equal(7, nExitCode);
      // Kept.txt already has the exe's write time, so the launcher leaves its old text.
      Assert.Equal("old!", File.ReadAllText(sKept));
      Assert.Contains("Unknown flag value “Bogus”", sError);
      // The unknown flag is reported, yet the SaveFile beside it is still applied.
      Assert.Equal("new!", File.ReadAllText(Path.Combine(_content, "Flag.txt")));
      Assert.Contains("The file name “TWICE.txt” is targeted by more than one product content file.", sError);
    }

    [Fact]
    public void ExpandsNugetPackagesIntoAFolderNamedAfterThem()
    {
      var package = Zip(("lib/net45/Foo.txt", Encoding.ASCII.GetBytes("foo")));
      var resources = Zip(Content(("Packages/Foo.1.0.0.(PCFAction ExpandNuget).nupkg", package)), Cmd(Mode, ByFile, Class, "/Launcher::MethodName:Param"));
      Assert.Equal((7, ""), Launch(resources));
      // The folder takes the package name without ".nupkg", and the entry's slashes become
      // folders.
      Assert.Equal("foo", File.ReadAllText(Path.Combine(_content, "Packages/Foo.1.0.0/lib/net45/Foo.txt")));
    }

    [Theory]
    [InlineData("", "The launcher has not been programed to execute any activity.")]
    [InlineData("/Launcher::Mode:Other", "Unsupported launcher mode “Other”.")]
    [InlineData(Mode + " /Launcher::Target:NativeStaticLibrary", "does not support the NativeStaticLibrary execution target because it is a native target.")]
    [InlineData(Mode + " /Launcher::Target:Other", "does not support the Other execution target because it is not a known target.")]
    [InlineData(Mode, "Either assembly name or assembly file path must be specified.\nThe class name must be specified.\nThe method name must be specified.")]
    [InlineData(Mode + " /Launcher::AssemblyName:A /Launcher::AssemblyFile:B /Launcher::ClassName:C /Launcher::MethodName:D",
                "Both assembly name and assembly file path cannot be specified at the same time.")]
    public void RejectsSwitchesThatNameNothingToRun(string sArgs, string sMessage)
    {
      // An empty sArgs gives a single empty argument.
      var (nExitCode, sError) = Launch(null, sArgs.Split(' '));
      Assert.Equal(87, nExitCode);
      Assert.StartsWith("Cannot run JetBrains Launcher.", sError);
      Assert.Contains(sMessage, sError);
    }

    [Fact]
    public void FailuresExitWithTheirHResult()
    {
      var (nExitCode, sError) = Launch(null, Mode, ByFile, "/Launcher::ClassName:Missing", "/Launcher::MethodName:Param");
      // The exit code is the low byte of the exception's HResult.
      Assert.Equal(new TypeLoadException().HResult & 0xFF, nExitCode);
      Assert.StartsWith("Cannot run JetBrains Launcher.", sError);
      Assert.Contains("Missing", sError);

      (nExitCode, sError) = Launch(Zip(Res(8765, "no version")), Mode);
      // A version resource that cannot be parsed fails before any switch is checked, with exit
      // code 5 and another message.
      Assert.Equal(5, nExitCode);
      Assert.StartsWith("The entry point could not be run.", sError);
    }

    // Hands out at most three bytes a read
    private class Trickle : MemoryStream
    {
      public Trickle(byte[] data) : base(data) {}
      /// <summary>
      /// Capping every read at three bytes makes callers loop to get a whole buffer.
      /// </summary>
      public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 3));
    }

    [Fact]
    public void StreamUtilsReadAndCopyEveryByte()
    {
      var buffer = new byte[10];
      // Twelve bytes are offered, and buffer[9] being 10 shows that all four short reads (3+3+3+1)
      // were gathered.
      StreamUtils.ReadFully(new Trickle(Enumerable.Range(1, 12).Select(i => (byte)i).ToArray()), buffer);
      Assert.Equal(10, buffer[9]);
      // Nine bytes cannot fill ten, so ReadFully throws rather than returning short.
      Assert.Throws<EndOfStreamException>(() => StreamUtils.ReadFully(new Trickle(new byte[9]), buffer));

      var destination = new MemoryStream();
      // 300 bytes pass through a 128-byte buffer in several rounds.
      StreamUtils.Copy(new Trickle(new byte[300]), destination, new byte[128]);
      Assert.Equal(300, destination.Length);
      // A 127-byte buffer is refused even for an empty source, so 128 is the smallest buffer Copy
      // accepts.
      Assert.Throws<ArgumentException>(() => StreamUtils.Copy(new MemoryStream(), destination, new byte[127]));
    }

    [Fact]
    public void CompressionMethodsKeepTheirZipCodes()
    {
      // Enum.Parse throws when a launcher name is missing from the package's enum, so the names
      // must match as well as the values.
      foreach (var sName in Enum.GetNames(typeof(LauncherCompressionMethod)))
        Assert.Equal((int)Enum.Parse(typeof(CompressionMethod), sName), (int)Enum.Parse(typeof(LauncherCompressionMethod), sName));
    }

    [Theory]
    [InlineData(@"C:\dir\f", @"dir\f")]
    [InlineData("C:dir", "dir")]
    [InlineData(@"\\srv\share\dir\f", @"dir\f")]
    [InlineData("//srv/share", "")]
    [InlineData(@"dir\f", @"dir\f")]
    public void DropPathRootDropsDriveAndUncRoots(string sPath, string sExpected)
    {
      Assert.Equal(sExpected, WindowsPathUtils.DropPathRoot(sPath));
    }
  }
}
