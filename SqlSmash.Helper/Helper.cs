/*
 * Forwards host calls to one command that opens Config.SqlSmashUrl through the DTE. On the add-in
 * route, Initialize(AddIn) keeps the DTE and a command name made of the ProgID, a dot and the
 * caption, and QueryStatus and Exec act only on that name. On the package route, Initialize keeps
 * the DTE and registers a MenuCommand that runs the same RunCommand. Cleanup removes that command
 * and drops all state; the lifecycle calls only log.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;

using EnvDTE;
using EnvDTE80;

using Microsoft.VisualStudio.Shell.Interop;

using SqlSmashBootstrapper;

namespace SqlSmash
{
    /// <summary>
    /// The helper that the bootstrapper loads for the SSMS version and forwards every host call to.
    /// </summary>
    [Export(typeof(IHelper))]
    public class Helper : IHelper
    {
        /// <summary>
        /// Menu command number under the group GUID; a host invokes the command by this number
        /// together with that GUID.
        /// </summary>
        private const int CommandId = 0x0100;

        private DTE2 _dte2;
        private string _commandName;
        private IMenuCommandService _menuCommandService;
        private MenuCommand _menuCommand;

        public void Initialize(AddIn addInInst)
        {
            _dte2 = (DTE2)addInInst.DTE;
            _commandName = addInInst.ProgID + "." + Config.SqlSmashCaptionText;
        }

        public void Initialize(DTE2 dte2,
                               IVsProfferCommands4 vsProfferService,
                               IMenuCommandService menuCommandService,
                               IVsUIShell uiShell,
                               string packageGuidString,
                               string packageGuidGroup)
        {
            _dte2 = dte2;
            _menuCommandService = menuCommandService;
            // An unparsable group GUID string makes new Guid throw before anything is registered.
            _menuCommand = new MenuCommand((sender, e) => RunCommand(), new CommandID(new Guid(packageGuidGroup), CommandId));
            _menuCommandService.AddCommand(_menuCommand);
        }

        public void QueryStatus(string commandName, ref vsCommandStatus status)
        {
            // Before Initialize(AddIn) the name is null, so any non-null name leaves status as the
            // caller set it.
            if (commandName == _commandName)
            {
                status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
            }
        }

        public void Exec(string commandName)
        {
            if (commandName == _commandName)
            {
                RunCommand();
            }
        }

        public void Cleanup()
        {
            // The service is only stored together with the command, so this check also keeps the
            // service non-null here.
            if (_menuCommand != null)
            {
                _menuCommandService.RemoveCommand(_menuCommand);
            }

            _menuCommand = null;
            _menuCommandService = null;
            _commandName = null;
            _dte2 = null;
        }

        public void StartupComplete(ref Array custom) => Logger.Info("Helper: startup complete");

        public void AddInsUpdate(ref Array custom) => Logger.Info("Helper: add-ins updated");

        public void BeginShutdown(ref Array custom) => Logger.Info("Helper: shutdown begins");

        /// <summary>
        /// _dte2 is null before either Initialize and after Cleanup, so a call then throws
        /// NullReferenceException.
        /// </summary>
        private void RunCommand() => _dte2.ItemOperations.Navigate(Config.SqlSmashUrl);
    }
}
