// ReSharper disable once CheckNamespace
// Namespace is conventional
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Text;

using EnvDTE;
using EnvDTE80;

using Microsoft.VisualStudio.Shell.Interop;

using NAppUpdate.Framework.Tasks;

using SqlSmashBootstrapper;

using IComAddIn = EnvDTE.AddIn;
using IDTCommandTarget = EnvDTE.IDTCommandTarget;
using IRegularAddIn = Extensibility.IDTExtensibility2;

// ReSharper restore CheckNamespace
// ReSharper disable once CheckNamespace
public class SqlSmash : IRegularAddIn, IDTCommandTarget
{
  /// <summary>
  /// Filled only by container.ComposeParts in LoadHelper; until that succeeds it stays null, which
  /// is why every forwarding method uses a null check.
  /// </summary>
  [Import(typeof(IHelper))]
// ReSharper disable once InconsistentNaming
  private IHelper _mHelper;

  /// <summary>
  /// Static, so a single resolver reference is shared by all instances; OnBeginShutdown stops it.
  /// </summary>
  private static AssemblyResolver _mAssemblyResolver;
  /// <summary>
  /// Set by DetectSsmsVersion and read afterwards by StartAssemblyResolver and LoadHelper, so
  /// detection must run first.
  /// </summary>
  private SSMSVersion SsmsVer;

  /// <summary>
  /// Only a startup connection does any work; every other connect mode leaves the helper unloaded.
  /// </summary>
  public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref Array custom)
  {
    if (connectMode != Extensibility.ext_ConnectMode.ext_cm_Startup)
    {
      return;
    }

    Connect(application, addInInst);
  }

  /// <summary>
  /// The order is fixed: the version must be known before the resolver starts and the helper
  /// assembly is chosen, and the helper must be composed before it is initialized. Every exception
  /// is logged and swallowed, so the host keeps running with _mHelper possibly still null.
  /// </summary>
  private void Connect(object application, object addInInst)
  {
    try
    {
      Logger.Info(StringTable.Get(-2097882919));
      DetectSsmsVersion((DTE2)application);
      StartAssemblyResolver();
      LoadHelper();
      _mHelper.Initialize((IComAddIn)addInInst);
    }
    catch (FileNotFoundException ex)
    {
      // Collects each entry of ex.Data into one text, formatted with its key, its value and a line
      // break.
      var data = new StringBuilder();
      foreach (object key in ex.Data.Keys)
      {
        data.Append(string.Format(StringTable.Get(-2097882943), key, ex.Data[key], Environment.NewLine));
      }

      // The file name and fusion log are logged together with the collected data, then the inner
      // exception is logged on its own.
      Logger.Error(string.Format(StringTable.Get(-2097882911), ex.FileName, ex.FusionLog, data), ex);
      Logger.Error(StringTable.Get(-2097882963), ex.InnerException);
    }
    catch (Exception ex)
    {
      Logger.Error(StringTable.Get(-2097883045), ex);
    }
  }

  /// <summary>
  /// A second entry point that runs the same sequence as Connect but hands the host's services to
  /// the helper. Failures are logged in the same way and never rethrown.
  /// </summary>
  public void Initialize(DTE2 application,
                         IVsProfferCommands4 vsProfferService,
                         IMenuCommandService menuCommandService,
                         IVsUIShell uiShell,
                         string packageGuidString,
                         string packageGuidGroup)
  {
    try
    {
      Logger.Info(StringTable.Get(-2097882919));
      DetectSsmsVersion(application);
      StartAssemblyResolver();
      LoadHelper();
      _mHelper.Initialize(application, vsProfferService, menuCommandService, uiShell, packageGuidString, packageGuidGroup);
    }
    catch (FileNotFoundException ex)
    {
      var data = new StringBuilder();
      foreach (object key in ex.Data.Keys)
      {
        data.Append(string.Format(StringTable.Get(-2097882943), key, ex.Data[key], Environment.NewLine));
      }

      Logger.Error(string.Format(StringTable.Get(-2097882911), ex.FileName, ex.FusionLog, data), ex);
      Logger.Error(StringTable.Get(-2097882963), ex.InnerException);
    }
    catch (Exception ex)
    {
      Logger.Error(StringTable.Get(-2097883045), ex);
    }
  }

  /// <summary>
  /// Prefixes are tested in order and the first match wins; any version matching none of them falls
  /// through to V2023.
  /// </summary>
  private void DetectSsmsVersion(DTE2 dte2)
  {
    Logger.Info(string.Format(StringTable.Get(-2097883023), dte2.Version));

    string version = dte2.Version;
    if (version.StartsWith(StringTable.Get(-2097883111)))
    {
      SsmsVer = SSMSVersion.V2014;
    }
    else if (version.StartsWith(StringTable.Get(-2097883118)) ||
             version.StartsWith(StringTable.Get(-2097883129)) ||
             version.StartsWith(StringTable.Get(-2097883080)))
    {
      SsmsVer = SSMSVersion.V2012;
    }
    else if (version.StartsWith(StringTable.Get(-2097883091)) ||
             version.StartsWith(StringTable.Get(-2097883098)))
    {
      SsmsVer = SSMSVersion.V2016;
    }
    else if (version.StartsWith(StringTable.Get(-2097882661)))
    {
      SsmsVer = SSMSVersion.V2017;
    }
    else if (version.StartsWith(StringTable.Get(-2097882676)))
    {
      SsmsVer = SSMSVersion.V2019;
    }
    else
    {
      SsmsVer = SSMSVersion.V2023;
    }

    // Logs the chosen enum value with the same format string used above for the raw version text.
    Logger.Info(string.Format(StringTable.Get(-2097883023), SsmsVer));
  }

  /// <summary>
  /// Picks the helper assembly file under Config.SqlSmashPath for the detected version; V2012 is
  /// reached through the default branch.
  /// </summary>
  private void LoadHelper()
  {
    string helperAssemblyPath;
    switch (SsmsVer)
    {
      case SSMSVersion.V2023:
        helperAssemblyPath = Path.Combine(Config.SqlSmashPath, StringTable.Get(-2097882632));
        break;
      case SSMSVersion.V2019:
        helperAssemblyPath = Path.Combine(Config.SqlSmashPath, StringTable.Get(-2097882655));
        break;
      case SSMSVersion.V2017:
        helperAssemblyPath = Path.Combine(Config.SqlSmashPath, StringTable.Get(-2097882738));
        break;
      case SSMSVersion.V2016:
        helperAssemblyPath = Path.Combine(Config.SqlSmashPath, StringTable.Get(-2097882697));
        break;
      case SSMSVersion.V2014:
        helperAssemblyPath = Path.Combine(Config.SqlSmashPath, StringTable.Get(-2097882788));
        break;
      default:
        helperAssemblyPath = Path.Combine(Config.SqlSmashPath, StringTable.Get(-2097882811));
        break;
    }

    try
    {
      // The catalog holds only this one assembly, so it must export exactly one IHelper. A
      // composition failure is not a ReflectionTypeLoadException and goes straight to the caller's
      // handler.
      var catalog = new AssemblyCatalog(helperAssemblyPath);
      var container = new CompositionContainer(catalog);
      container.ComposeParts(this);
    }
    catch (ReflectionTypeLoadException ex)
    {
      // Each loader exception is logged on its own, since the outer message alone does not name
      // the failing types; the rethrow then lets the caller log the failure again.
      Logger.Error(StringTable.Get(-2097882762), ex);
      foreach (Exception loaderException in ex.LoaderExceptions)
      {
        Logger.Error(loaderException);
      }

      throw;
    }
  }

  /// <summary>
  /// Cleanup runs only when the host shuts down or the user closes the add-in; other disconnect
  /// modes keep the helper as it is.
  /// </summary>
  public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref Array custom)
  {
    if (disconnectMode == Extensibility.ext_DisconnectMode.ext_dm_HostShutdown ||
        disconnectMode == Extensibility.ext_DisconnectMode.ext_dm_UserClosed)
    {
      Cleanup();
    }
  }

  public void Cleanup()
  {
    _mHelper?.Cleanup();
  }

  public void OnAddInsUpdate(ref Array custom)
  {
    _mHelper?.AddInsUpdate(ref custom);
  }

  public void OnStartupComplete(ref Array custom)
  {
    _mHelper?.StartupComplete(ref custom);
  }

  /// <summary>
  /// The resolver is stopped before the helper receives the shutdown call.
  /// </summary>
  public void OnBeginShutdown(ref Array custom)
  {
    if (_mAssemblyResolver != null)
    {
      _mAssemblyResolver.Stop();
    }

    _mHelper?.BeginShutdown(ref custom);
  }

  /// <summary>
  /// Only the default execute option is forwarded. handled becomes true exactly when a helper
  /// exists, whatever that helper did with the command.
  /// </summary>
  public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
  {
    handled = false;
    if (executeOption != vsCommandExecOption.vsCommandExecOptionDoDefault)
    {
      return;
    }

    _mHelper?.Exec(commandName);
    handled = _mHelper != null;
  }

  /// <summary>
  /// Forwards only when no status text is requested; without a helper, status is left as the caller
  /// passed it.
  /// </summary>
  public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
  {
    if (neededText != vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
    {
      return;
    }

    _mHelper?.QueryStatus(commandName, ref status);
  }

  /// <summary>
  /// Replaces the shared static resolver with one built for the current SsmsVer.
  /// </summary>
  private void StartAssemblyResolver()
  {
    _mAssemblyResolver = new AssemblyResolver(SsmsVer);
    _mAssemblyResolver.Start();
  }
}
