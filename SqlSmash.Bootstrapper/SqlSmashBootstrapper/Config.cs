// ReSharper disable once CheckNamespace
// Namespace is conventional
namespace SqlSmashBootstrapper
{
  using System.IO;
  using System.Reflection;

  /// <summary>
  /// Holds fixed values for the add-in: its caption, its install folder and display names for each
  /// SSMSVersion.
  /// </summary>
  public class Config
  {
    #region Constants

    public const string SqlSmashUrl = "http://www.addin.example";
    public const string SqlSmashCaptionText = "SqlSmash";

    #endregion
    #region Internals

    /// <summary>
    /// Computed once when the type is first used, from the location of the executing assembly;
    /// Logger and LoadHelper build file paths from it.
    /// </summary>
    internal static readonly string SqlSmashPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

    /// <summary>
    /// Maps each version to a display string, and any value outside the enum gets the same string
    /// as V2012.
    /// </summary>
    internal static string GetVersionName(SSMSVersion version)
    {
      switch (version)
      {
        case SSMSVersion.V2012:
          return StringTable.Get(-2097881158);
        case SSMSVersion.V2014:
          return StringTable.Get(-2097881266);
        case SSMSVersion.V2016:
          return StringTable.Get(-2097881314);
        case SSMSVersion.V2017:
          return StringTable.Get(-2097881298);
        case SSMSVersion.V2019:
          return StringTable.Get(-2097884930);
        case SSMSVersion.V2023:
          return StringTable.Get(-2097885042);
        default:
          return StringTable.Get(-2097881158);
      }
    }

    #endregion
  }
}
