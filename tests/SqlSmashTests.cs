/*
 * Drives the SqlSmash add-in as the host would, through HostObject proxies that write every host
 * call into _mHostCalls, and reads what the bootstrapper's log file gains during each step.
 * Connect calls OnConnection with a chosen version and mode; QueryStatus and Exec wrap the host's
 * ref-parameter calls and return only the status or the handled flag. Emit writes empty assemblies
 * into a version's folder, so a load by name shows whether the AssemblyResolver is hooked. Tests
 * that connect end with OnBeginShutdown, because the AssemblyResolve hook lives in the AppDomain
 * and would outlast the test.
 */
namespace SqlSmashTests
{
  using System;
  using System.ComponentModel.Design;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Reflection.Emit;

  using EnvDTE;

  using EnvDTE80;

  using Extensibility;

  using log4net;
  using log4net.Appender;

  using Microsoft.VisualStudio.Shell.Interop;

  using Ssms;

  using SqlSmashBootstrapper;

  using Xunit;

  /// <summary>
  /// The add-in as the host drives it, with the helper deployed in the add-in folder.
  /// </summary>
  public class SqlSmashTests
  {
    #region Fields

    /// <summary>
    /// The name the helper builds from HostObject's ProgID "SqlSmash" and the caption.
    /// </summary>
    private const string Command = "SqlSmash.SqlSmash";
    /// <summary>
    /// Start of the host log line that RunCommand's Navigate call writes; only this prefix is
    /// matched.
    /// </summary>
    private const string Navigate = "host: ItemOperations.Navigate(http://www.addin.example";

    /// <summary>
    /// xUnit makes a new instance for each test, so this log starts empty each time;
    /// OtherConnectModesDoNothing relies on that.
    /// </summary>
    private readonly StringWriter _mHostCalls = new StringWriter();
    /// <summary>
    /// Passed by ref to every lifecycle call.
    /// </summary>
    private Array _mCustom = new object[0];

    #endregion
    #region Add-in start

    [Fact]
    public void AddInStartLoadsTheVersionsHelperAndInitialisesItWithTheAddIn()
    {
      SqlSmash addIn = null;
      string log = During(() => addIn = Connect("19.0"));

      // Matches the string id the bootstrapper logs on start, as StringTable.Get renders it.
      Assert.Contains("-2097882919", log);
      // Helper.Initialize(AddIn) reads addInInst.DTE, so this call shows the helper was
      // initialised.
      Assert.Contains("host: AddIn.get_DTE()", _mHostCalls.ToString());
      // The file exists only in the V2023 folder, so the load succeeds only while connecting has
      // hooked a resolver that uses V2023 for "19.0".
      Assert.NotNull(Assembly.Load(Emit(SSMSVersion.V2023, "ResolvedAfterAddInStart")));
      // Unhooks the resolver so later tests don't resolve through it.
      addIn.OnBeginShutdown(ref _mCustom);
    }

    [Fact]
    public void OtherConnectModesDoNothing()
    {
      // A mode other than startup reaches no host object, so nothing is logged.
      Connect("19.0", ext_ConnectMode.ext_cm_AfterStartup);

      Assert.Empty(_mHostCalls.ToString());
    }

    [Fact]
    public void AVersionWhoseHelperIsNotDeployedIsLoggedNotThrown()
    {
      SqlSmash addIn = null;
      // The version text comes from the string table and names a version whose helper is not
      // deployed.
      string log = During(() => addIn = Connect(StringTable.Get(-2097883111) + ".0"));

      // The failure is logged as an error by the bootstrapper's logger instead of escaping
      // OnConnection.
      Assert.Contains("ERROR SqlSmash.Bootstrapper - -2097882911", log);
      // No helper was initialised, so the DTE was never read.
      Assert.DoesNotContain("AddIn.get_DTE", _mHostCalls.ToString());
      // Without a helper every later call stays harmless: the command is unsupported and not
      // handled.
      addIn.OnStartupComplete(ref _mCustom);
      Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, QueryStatus(addIn, Command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone));
      Assert.False(Exec(addIn, Command, vsCommandExecOption.vsCommandExecOptionDoDefault));
      addIn.OnBeginShutdown(ref _mCustom);
      addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref _mCustom);
    }

    #endregion
    #region Package start

    [Fact]
    public void PackageStartHandsTheHelperThePackagesServices()
    {
      var host = new HostObject("19.0", _mHostCalls);
      var menuCommands = new MenuCommandService(new ServiceContainer());
      // 0x0100 matches Helper.CommandId, and the group GUID is passed last below, so the helper
      // registers at exactly this CommandID.
      var commandId = new CommandID(Guid.NewGuid(), 0x0100);
      var addIn = new SqlSmash();
      // The first GUID is the package id, which Helper does not use.
      addIn.Initialize((DTE2)host.GetTransparentProxy(), host.Create<IVsProfferCommands4>(), menuCommands,
                       host.Create<IVsUIShell>(), Guid.NewGuid().ToString(), commandId.Guid.ToString());

      // GlobalInvoke finds the helper's MenuCommand and runs it, which navigates.
      Assert.True(menuCommands.GlobalInvoke(commandId));
      Assert.Contains(Navigate, _mHostCalls.ToString());
      addIn.Cleanup();
      // Cleanup removed the command from the service.
      Assert.Null(menuCommands.FindCommand(commandId));
      addIn.OnBeginShutdown(ref _mCustom); // stops the resolver that Initialize started
    }

    #endregion
    #region Commands

    [Fact]
    public void CommandsReachTheHelper()
    {
      SqlSmash addIn = Connect("19.0");

      Assert.Equal(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled,
                   QueryStatus(addIn, Command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone));
      Assert.True(Exec(addIn, Command, vsCommandExecOption.vsCommandExecOptionDoDefault));
      Assert.Contains(Navigate, _mHostCalls.ToString());
      addIn.OnBeginShutdown(ref _mCustom);
    }

    [Fact]
    public void CommandsWithOtherOptionsOrNamesDoNotRun()
    {
      SqlSmash addIn = Connect("19.0");

      // A non-default execute option is not handled.
      Assert.False(Exec(addIn, Command, vsCommandExecOption.vsCommandExecOptionPromptUser));
      // Asking for command text leaves the status unsupported.
      Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported,
                   QueryStatus(addIn, Command, vsCommandStatusTextWanted.vsCommandStatusTextWantedName));
      Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported,
                   QueryStatus(addIn, "SqlSmash.Other", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone));
      // A different name is reported as handled, yet the check below shows no navigation ran.
      Assert.True(Exec(addIn, "SqlSmash.Other", vsCommandExecOption.vsCommandExecOptionDoDefault));
      Assert.DoesNotContain(Navigate, _mHostCalls.ToString());
      addIn.OnBeginShutdown(ref _mCustom);
    }

    #endregion
    #region Host lifecycle

    [Fact]
    public void HostLifecycleReachesTheHelper()
    {
      SqlSmash addIn = Connect("19.0");
      string log = During(() =>
      {
        addIn.OnStartupComplete(ref _mCustom);
        addIn.OnAddInsUpdate(ref _mCustom);
        addIn.OnBeginShutdown(ref _mCustom);
      });

      // Each lifecycle call reaches the helper, whose handlers only log these lines.
      Assert.Contains("Helper: startup complete", log);
      Assert.Contains("Helper: add-ins updated", log);
      Assert.Contains("Helper: shutdown begins", log);
      // After OnBeginShutdown the resolver is unhooked, so an assembly found only in the V2023
      // folder no longer loads.
      Assert.Throws<FileNotFoundException>(() => Assembly.Load(Emit(SSMSVersion.V2023, "NotResolvedAfterShutdown")));

      // UISetupComplete keeps the helper, so Exec still navigates.
      addIn.OnDisconnection(ext_DisconnectMode.ext_dm_UISetupComplete, ref _mCustom);
      Exec(addIn, Command, vsCommandExecOption.vsCommandExecOptionDoDefault);
      Assert.Contains(Navigate, _mHostCalls.ToString());

      // Clear the host log so the next check sees only calls made after the user closes the
      // add-in.
      _mHostCalls.GetStringBuilder().Clear();
      // UserClosed releases the helper, so Exec no longer reaches the DTE.
      addIn.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref _mCustom);
      Exec(addIn, Command, vsCommandExecOption.vsCommandExecOptionDoDefault);
      Assert.DoesNotContain(Navigate, _mHostCalls.ToString());
    }

    #endregion
    #region Assembly resolving

    [Fact]
    public void ResolverAnswersFromTheVersionFolderUntilStopped()
    {
      var resolver = new AssemblyResolver(SSMSVersion.V2019);
      string resolved = Emit(SSMSVersion.V2019, "ResolvedFromVersionFolder");
      // Emitted before Stop so the file exists; only the missing hook makes the later load fail.
      string unresolved = Emit(SSMSVersion.V2019, "NotResolvedAfterStop");

      resolver.Start();
      Assert.Equal(resolved, Assembly.Load(resolved).GetName().Name);
      // A name found in neither folder makes the handler return null, so the load fails.
      Assert.Throws<FileNotFoundException>(() => Assembly.Load("InNoFolder"));
      resolver.Stop();
      Assert.Throws<FileNotFoundException>(() => Assembly.Load(unresolved));
    }

    #endregion
    #region Logging

    [Fact]
    public void LoggerWritesToTheFileThatItsConfigNames()
    {
      string log = During(() =>
      {
        Logger.Warn("disk is slow");
        Logger.Error("update failed", new InvalidOperationException("feed is gone"));
      });

      // Level names are padded to one width, hence two spaces after WARN and one after ERROR.
      Assert.Contains("WARN  SqlSmash.Bootstrapper - disk is slow", log);
      Assert.Contains("ERROR SqlSmash.Bootstrapper - update failed", log);
      // The exception's message is written along with the log message.
      Assert.Contains("feed is gone", log);
    }

    #endregion
    #region Privates

    /// <summary>
    /// What the bootstrapper's log file gains while the action runs.
    /// </summary>
    private static string During(Action action)
    {
      // Writes once first so the file exists before its length is read.
      Logger.Info("test starts");
      // Takes the repository's only FileAppender; Single throws if there is none or more than one.
      string path = LogManager.GetRepository(typeof(Logger).Assembly).GetAppenders().OfType<FileAppender>().Single().File;
      long start = new FileInfo(path).Length;
      action();
      // FileShare.ReadWrite lets this reader open the file while the appender still has it open
      // for writing.
      using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
      {
        // Skips what was there before the action: with a 1200-byte file, reading starts at byte
        // 1200.
        reader.BaseStream.Seek(start, SeekOrigin.Begin);
        return reader.ReadToEnd();
      }
    }

    /// <summary>
    /// Writes an empty assembly into the version's folder, where only the resolver finds it.
    /// </summary>
    private static string Emit(SSMSVersion version, string name)
    {
      // CreateDirectory also returns the folder when it already exists.
      string folder = Directory.CreateDirectory(Path.Combine(Config.SqlSmashPath, Config.GetVersionName(version))).FullName;
      // Save-only access: the builder can write the assembly to the folder but cannot run it.
      AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, folder);
      // The module file has the same name as the saved file, so the assembly is written as a
      // single file.
      builder.DefineDynamicModule(name, name + ".dll");
      builder.Save(name + ".dll");
      // Returns the simple name that Assembly.Load is then given.
      return name;
    }

    private SqlSmash Connect(string version, ext_ConnectMode connectMode = ext_ConnectMode.ext_cm_Startup)
    {
      var host = new HostObject(version, _mHostCalls);
      var addIn = new SqlSmash();
      // The host proxy serves as DTE2 and Create<AddIn> as the AddIn object, both logging into
      // _mHostCalls.
      addIn.OnConnection(host.GetTransparentProxy(), connectMode, host.Create<AddIn>(), ref _mCustom);
      return addIn;
    }

    private static vsCommandStatus QueryStatus(SqlSmash addIn, string commandName, vsCommandStatusTextWanted neededText)
    {
      // Starts as unsupported, so an add-in that leaves the status alone reads as unsupported.
      var status = vsCommandStatus.vsCommandStatusUnsupported;
      object commandText = null;
      addIn.QueryStatus(commandName, neededText, ref status, ref commandText);
      return status;
    }

    private static bool Exec(SqlSmash addIn, string commandName, vsCommandExecOption executeOption)
    {
      object varIn = null;
      object varOut = null;
      // Starts false, so an add-in that leaves the flag alone reads as not handled.
      bool handled = false;
      addIn.Exec(commandName, executeOption, ref varIn, ref varOut, ref handled);
      return handled;
    }

    #endregion
  }
}
