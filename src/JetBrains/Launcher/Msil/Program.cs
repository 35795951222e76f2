using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Policy;
using System.Text;

// ReSharper disable NotResolvedInText
// ReSharper disable BitwiseOperatorOnEnumWithoutFlags

namespace JetBrains.Launcher.Msil
{
  public static class Program
  {
    [STAThread]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static int Main(string [] args)
    {
      try
      {
        return (int)Run(args);
      }
      catch (Exception e)
      {
        Message.ShowError("The entry point could not be run.\n\n" + e.Message);
        return (int) Constants.E_FAIL;
      }
    }


    private static bool IsRunningOnMono()
    {
      // Type is null if we are running .NET, and not null if we are running on Mono
      return Type.GetType("Mono.Runtime") != null;
    }

    // This function contains all the smartness of the whole bootstrap infrastructure. It creates an Evidence
    // object to vouch that the new AppDomain's code is properly a member of MyComputer and trusted, unpacks
    // the payload (program and dependant assemblies) into the Temp derived folder, creates a new AppDomain
    // that uses that folder as its BaseDirectory for all assemblies, and sets Evidence on that AppDomain on
    // its code. Then it invokes the true entry point and we are closing down.
    private static uint LoadAndRun(CEnvironment env)
    {
      var diContentRoot = Expander.ExpandIfNeeded(env);
      AppDomain appdomain;
      if (diContentRoot == null)
      {
        // if an assembly file is given, use its folder
        // as the base directory for the new AppDomain, rather than extracted one
        var sAssemblyFile = env.CommandLine.FindValue(CommandLine.CMDLINE_NAMESPACE_LAUNCHER, CommandLine.CMDLINE_NAME_ASSEMBLY_FILE);
        if (!string.IsNullOrEmpty(sAssemblyFile))
        {
          var diAssemblyFile = new FileInfo(sAssemblyFile).Directory;
          if (diAssemblyFile != null)
          {
            diContentRoot = diAssemblyFile;
          }
        }
      }
      // if we loaded content or used assemblyfile, start entryway app domain
      if (diContentRoot != null)
      {
        var evidence = new Evidence();
        if (!IsRunningOnMono())
        {
          try
          {
            dynamic dynEvidence = evidence;
            dynEvidence.AddHostEvidence(new Zone(SecurityZone.MyComputer));
          }
          catch (Exception e)
          {
            Message.ShowError("Could not set the Host Evidence for the new appdomain. " + e.Message);
          }
        }

        var appdomainSetup = new AppDomainSetup
        {
          ApplicationName = env.ProductName,
          ApplicationBase = diContentRoot.FullName,
          LoaderOptimization = LoaderOptimization.SingleDomain,
        };
        appdomain = AppDomain.CreateDomain("Entryway", evidence, appdomainSetup);
      }
      else
      {
        // use the current app domain
        appdomain = AppDomain.CurrentDomain;
      }
      return LoadAndRun_Invoke(env, appdomain);
    }

    private static uint LoadAndRun_Invoke(CEnvironment env, AppDomain appdomain)
    {
      var sTarget = env.CommandLine.FindValue(CommandLine.CMDLINE_NAMESPACE_LAUNCHER, CommandLine.CMDLINE_NAME_TARGET) ?? "";
      var sbErrors = new StringBuilder();
      if (string.Equals(sTarget, CommandLine.CMDLINE_VALUE_TARGET_ASSEMBLY, StringComparison.InvariantCultureIgnoreCase) || string.IsNullOrWhiteSpace(sTarget))
      {
        var sAssemblyName = env.CommandLine.FindValue(CommandLine.CMDLINE_NAMESPACE_LAUNCHER, CommandLine.CMDLINE_NAME_ASSEMBLY_NAME);
        var sAssemblyFile = env.CommandLine.FindValue(CommandLine.CMDLINE_NAMESPACE_LAUNCHER, CommandLine.CMDLINE_NAME_ASSEMBLY_FILE);
        var sClassName = env.CommandLine.FindValue(CommandLine.CMDLINE_NAMESPACE_LAUNCHER, CommandLine.CMDLINE_NAME_CLASS_NAME);
        var sMethodName = env.CommandLine.FindValue(CommandLine.CMDLINE_NAMESPACE_LAUNCHER, CommandLine.CMDLINE_NAME_METHOD_NAME);
        // verify required
        if (string.IsNullOrWhiteSpace(sAssemblyName) && string.IsNullOrWhiteSpace(sAssemblyFile))
        {
          sbErrors.AppendLine("Either assembly name or assembly file path must be specified.");
        }
        if (!string.IsNullOrWhiteSpace(sAssemblyName) && !string.IsNullOrWhiteSpace(sAssemblyFile))
        {
          sbErrors.AppendLine("Both assembly name and assembly file path cannot be specified at the same time.");
        }
        if (string.IsNullOrWhiteSpace(sClassName))
        {
          sbErrors.AppendLine("The class name must be specified.");
        }
        if (string.IsNullOrWhiteSpace(sMethodName))
        {
          sbErrors.AppendLine("The method name must be specified.");
        }
        if (sbErrors.Length > 0)
        {
          Message.CannotRunTheProduct("Cannot run the launcher in the " + CommandLine.CMDLINE_VALUE_MODE_INVOKE_METHOD + " mode." +
                                      Environment.NewLine + Environment.NewLine + sbErrors);
          return Constants.E_INVALIDARG;
        }
        return LoadAndRun_Invoke_Managed(sAssemblyName, sAssemblyFile, sClassName, sMethodName, appdomain, env);
      }
      if (string.Equals(sTarget, CommandLine.CMDLINE_VALUE_NATIVE_EXEC_TARGET, StringComparison.InvariantCultureIgnoreCase) ||
          string.Equals(sTarget, CommandLine.CMDLINE_VALUE_NATIVE_DLIB_TARGET, StringComparison.InvariantCultureIgnoreCase) ||
          string.Equals(sTarget, CommandLine.CMDLINE_VALUE_NATIVE_SLIB_TARGET, StringComparison.InvariantCultureIgnoreCase))
      {
        sbErrors.AppendLine(string.Format("The managed launcher does not support the {0} execution target because it is a native target.", sTarget));
      }
      else
      {
        sbErrors.AppendLine(string.Format("The managed launcher does not support the {0} execution target because it is not a known target.", sTarget));
      }
      Message.CannotRunTheProduct("Cannot run the launcher in the " + CommandLine.CMDLINE_VALUE_MODE_INVOKE_METHOD + " mode." +
                                  Environment.NewLine + Environment.NewLine + sbErrors);
      return Constants.E_INVALIDARG;
    }

    private static uint LoadAndRun_Invoke_Managed(string sAssemblyName, string sAssemblyFile, string sClassName, string sMethodName, AppDomain appdomain,
      CEnvironment env)
    {
      try
      {
        return ((EntrywayInvokeManaged)appdomain.CreateInstanceFromAndUnwrap(env.OwnPath, typeof (EntrywayInvokeManaged).FullName))
          .InvokeManagedMethod(sAssemblyName, sAssemblyFile, sClassName, sMethodName);
      }
      catch (Exception e)
      {
        Message.CannotRunTheProduct(e.Message);
        try
        {
          var info = new SerializationInfo(e.GetType(), new FormatterConverter());
          e.GetObjectData(info, new StreamingContext(StreamingContextStates.Persistence));
          var nHR = (uint) info.GetInt32("HResult");
          return nHR == 0
            ? Constants.E_FAIL
            : nHR;
        }
        catch
        {
          // nothing specific to do: use E_FAIL
        }
        return Constants.E_FAIL;
      }
    }

    private static uint Run(string[] args)
    {
      var env = new CEnvironment(args);
      var sMode = env.CommandLine.FindValue(CommandLine.CMDLINE_NAMESPACE_LAUNCHER, CommandLine.CMDLINE_NAME_MODE);
      if (string.IsNullOrEmpty(sMode))
      {
        Message.CannotRunTheProduct("The launcher has not been programed to execute any activity.");
        return Constants.E_INVALIDARG;
      }
      if (string.Equals(sMode, CommandLine.CMDLINE_VALUE_MODE_INVOKE_METHOD, StringComparison.InvariantCultureIgnoreCase))
      {
        return LoadAndRun(env);
      }
      Message.CannotRunTheProduct("Unsupported launcher mode “" + sMode + "”.");
      return Constants.E_INVALIDARG;
    }
  }
}
