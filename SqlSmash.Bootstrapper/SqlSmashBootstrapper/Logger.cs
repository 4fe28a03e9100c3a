// ReSharper disable once CheckNamespace
// Namespace is conventional
namespace SqlSmashBootstrapper
{
  using System;
  using System.IO;

  using log4net;

  // ReSharper disable once InconsistentNaming
  public class Logger
  {
    #region Infos

    /// <summary>
    /// Every member forwards to the one static logger, so the first call to any of them triggers
    /// the static constructor.
    /// </summary>
    public static void Info(string info) => Log.Info(info);

    public static void Info(string info, Exception ex) => Log.Info(info, ex);

    #endregion
    #region Static Statics

    // ReSharper disable once InconsistentNaming
    private static readonly ILog Log;

    /// <summary>
    /// The configuration must be loaded before the logger is fetched; Config.SqlSmashPath is
    /// initialized first because this reads it.
    /// </summary>
    static Logger()
    {
      ConfigureLog4Net();
      Log = LogManager.GetLogger("SqlSmash.Bootstrapper");
    }

    #endregion
    #region Statics

    /// <summary>
    /// Reads the configuration file from the same folder as the add-in assembly.
    /// </summary>
    private static void ConfigureLog4Net() => log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(Config.SqlSmashPath, "SqlSmash.Bootstrapper.log4net.config")));

    #endregion
    #region Warnings

    public static void Warn(string errorMessage) => Log.Warn(errorMessage);

    public static void Warn(string errorMessage, Exception exception) => Log.Warn(errorMessage, exception);

    #endregion
    #region Errors

    /// <summary>
    /// Logs only the exception object, with no separate message text.
    /// </summary>
    public static void Error(Exception exception) => Log.Error(exception);

    public static void Error(string errorMessage, Exception exception) => Log.Error(errorMessage, exception);

    #endregion
  }
}
