// ReSharper disable once CheckNamespace
// Namespace is conventional
namespace SqlSmashBootstrapper
{
  using Microsoft.VisualStudio.Shell.Interop;

  /// <summary>
  /// Choices for update checking, each with a readable label in its Description attribute.
  /// </summary>
  public enum UpdateOptions
  {
    [System.ComponentModel.Description("Do Not Check")] DoNotCheck,

    [System.ComponentModel.Description("Check but let me choose when to install")] CheckButLetMeChooseWhenToInstall,

    [System.ComponentModel.Description("Check and try to update automatically (Recommended)")] AutoUpdate
  }

  /// <summary>
  /// The order of these members fixes their numeric values, so inserting a member in the middle
  /// changes the numbers of every member after it.
  /// </summary>
  public enum SSMSVersion
  {
    V2012,
    V2014,
    V2016,
    V2017,
    V2019,
    V2023
  }


  /// <summary>
  /// The contract a helper assembly exports so that SqlSmash can import it and forward host events
  /// to it.
  /// </summary>
  public interface IHelper
  {
    /// <summary>
    /// Used by the add-in connection path, which passes only the add-in instance.
    /// </summary>
    void Initialize(EnvDTE.AddIn addInInst);
    void Cleanup();
    void AddInsUpdate(ref System.Array custom);
    void StartupComplete(ref System.Array custom);
    void BeginShutdown(ref System.Array custom);
    void Exec(string commandName);
    void QueryStatus(string commandName, ref EnvDTE.vsCommandStatus status);

    /// <summary>
    /// Used by the package path, which passes the host's services and the package identifiers
    /// instead.
    /// </summary>
    void Initialize(EnvDTE80.DTE2 dte2,
                    IVsProfferCommands4 vsProfferService,
                    System.ComponentModel.Design.IMenuCommandService menuCommandService,
                    IVsUIShell uiShell,
                    string packageGuidString,
                    string packageGuidGroup);
  }
}
