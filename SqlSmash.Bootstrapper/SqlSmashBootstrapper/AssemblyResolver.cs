// ReSharper disable once CheckNamespace
// Namespace is conventional
namespace SqlSmashBootstrapper
{
  using System;
  using System.IO;
  using System.Reflection;

  /// <summary>
  /// Answers the assemblies that the host can't find: from the SSMS version's folder, else from the add-in folder.
  /// </summary>
  public class AssemblyResolver
  {
    #region Fields

    private readonly string _mVersionPath;

    #endregion

    public AssemblyResolver(SSMSVersion version)
    {
      _mVersionPath = Path.Combine(Config.SqlSmashPath, Config.GetVersionName(version));
    }

    #region Publics

    public void Start() => AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

    public void Stop() => AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;

    #endregion
    #region Privates

    private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    {
      string fileName = new AssemblyName(args.Name).Name + ".dll";
      foreach (string folder in new[] { _mVersionPath, Config.SqlSmashPath })
      {
        string path = Path.Combine(folder, fileName);
        if (File.Exists(path))
        {
          return Assembly.LoadFrom(path);
        }
      }

      return null;
    }

    #endregion
  }
}
