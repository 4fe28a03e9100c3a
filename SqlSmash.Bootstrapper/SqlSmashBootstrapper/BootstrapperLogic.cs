// ReSharper disable once CheckNamespace
// Namespace is conventional
namespace SqlSmashBootstrapper
{
  using System.IO;

  public static class BootstrapperLogic
  {
    #region Statics

    /// <summary>
    /// The bytes of the bootstrapper assembly's own file.
    /// </summary>
    public static byte[] GetBootstrapperAssembly() => File.ReadAllBytes(typeof(BootstrapperLogic).Assembly.Location);

    #endregion
  }
}
