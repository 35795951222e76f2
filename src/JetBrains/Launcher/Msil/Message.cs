/*
 * Reports errors to the user; CannotRunTheProduct prefixes a fixed cannot-run heading and passes
 * the text on to ShowError.
 */
using System;
using System.Runtime.InteropServices;

namespace JetBrains.Launcher.Msil
{
  public static class Message
  {
    /// <summary>
    /// Since this is true, ShowError writes every message to standard error and returns before the
    /// native message box call.
    /// </summary>
    private static readonly bool IsConsole = true;

    private const uint MB_ICONERROR = 0x10;

    public static string CompanyAndProductName
    {
      get { return "JetBrains Launcher"; }
    }

    public static void CannotRunTheProduct(string text)
    {
      ShowError("Cannot run " + CompanyAndProductName + "." + Environment.NewLine + Environment.NewLine + text);
    }

    [DllImport("User32.dll", ExactSpelling=true, CharSet=CharSet.Unicode, SetLastError=true)]
    private static extern unsafe int MessageBoxW(void* hWnd, char* lpText, char* lpCaption, uint uType);

    public static void ShowError(string text)
    {
      if (IsConsole)
      {
        Console.Error.WriteLine(text);
        return;
      }

      unsafe
      {
        // Pins both strings so their addresses stay valid for the duration of the native call.
        fixed (char* pText = text, pCaption = CompanyAndProductName)
        {
          MessageBoxW(null, pText, pCaption, MB_ICONERROR);
        }
      }
    }
  }
}
