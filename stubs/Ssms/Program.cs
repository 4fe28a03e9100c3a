// Stand-in for SQL Server Management Studio: loads the add-in assembly from the path it is given, creates the class
// SqlSmash as SSMS does and drives it with host objects (HostObject.cs), printing each call that reaches the host.
//   add-in route:  Ssms.exe <add-in assembly> <SSMS version> [command name ...]
//   package route: Ssms.exe --package <add-in assembly> <SSMS version> [menu command id ...]
namespace Ssms
{
  using System;
  using System.ComponentModel.Design;
  using System.Linq;
  using System.Reflection;

  using EnvDTE;

  using Extensibility;

  using Microsoft.VisualStudio.Shell.Interop;

  internal static class Program
  {
    #region Fields

    private static readonly Guid PackageGuid = new Guid("5c6b2b52-3f0e-4c2a-9d5e-6f4c1b7a2d10");
    private static readonly Guid GroupGuid = new Guid("8e1f4a63-0b2d-4e7c-a5f9-2d3c6b8e9f21");

    #endregion

    private static int Main(string[] args)
    {
      bool packageRoute = args.Length > 0 && args[0] == "--package";
      if (packageRoute)
      {
        args = args.Skip(1).ToArray();
      }

      if (args.Length < 2)
      {
        Console.Error.WriteLine("usage: Ssms.exe [--package] <add-in assembly> <SSMS version> [command ...]");
        return 2;
      }

      object addIn = Activator.CreateInstance(Assembly.LoadFrom(args[0]).GetType("SqlSmash", true));
      var host = new HostObject(args[1], Console.Out);
      if (packageRoute)
      {
        RunPackage(addIn, host, args.Skip(2).Select(int.Parse).ToArray());
      }
      else
      {
        RunAddIn(addIn, host, args.Skip(2).ToArray());
      }

      return 0;
    }

    #region Privates

    private static void RunAddIn(object addIn, HostObject host, string[] commandNames)
    {
      var extensibility = (IDTExtensibility2)addIn;
      var commandTarget = (IDTCommandTarget)addIn;
      Array custom = new object[0];
      Console.WriteLine("ssms: OnConnection(ext_cm_Startup)");
      extensibility.OnConnection(host.GetTransparentProxy(), ext_ConnectMode.ext_cm_Startup, host.Create<AddIn>(), ref custom);
      Console.WriteLine("ssms: OnStartupComplete");
      extensibility.OnStartupComplete(ref custom);
      foreach (string commandName in commandNames)
      {
        var status = vsCommandStatus.vsCommandStatusUnsupported;
        object commandText = null;
        commandTarget.QueryStatus(commandName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref commandText);
        Console.WriteLine("QueryStatus {0}: {1}", commandName, string.Join(" | ", Enum.GetValues(typeof(vsCommandStatus))
          .Cast<vsCommandStatus>().Where(flag => flag != 0 && status.HasFlag(flag))));

        object varIn = null;
        object varOut = null;
        bool handled = false;
        commandTarget.Exec(commandName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
        Console.WriteLine("Exec {0}: {1}", commandName, handled ? "handled" : "not handled");
      }

      Console.WriteLine("ssms: OnBeginShutdown");
      extensibility.OnBeginShutdown(ref custom);
      Console.WriteLine("ssms: OnDisconnection(ext_dm_HostShutdown)");
      extensibility.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
    }

    private static void RunPackage(object addIn, HostObject host, int[] commandIds)
    {
      var menuCommandService = new MenuCommandService(new ServiceContainer());
      Type addInType = addIn.GetType();
      Console.WriteLine("ssms: Initialize");
      addInType.GetMethod("Initialize").Invoke(addIn, new[]
      {
        host.GetTransparentProxy(), host.Create<IVsProfferCommands4>(), menuCommandService, host.Create<IVsUIShell>(),
        PackageGuid.ToString(), GroupGuid.ToString()
      });
      foreach (int commandId in commandIds)
      {
        bool invoked = menuCommandService.GlobalInvoke(new CommandID(GroupGuid, commandId));
        Console.WriteLine("GlobalInvoke {0}: {1}", commandId, invoked ? "invoked" : "not found");
      }

      Console.WriteLine("ssms: Cleanup");
      addInType.GetMethod("Cleanup").Invoke(addIn, null);
    }

    #endregion
  }
}
