/*
 * One shared instance, reachable only through Instance since the constructor is private, holds a
 * single configuration object that callers change in place.
 */
namespace NAppUpdate.Framework
{
  using System.Runtime.InteropServices;

  using NAppUpdate.Framework.Common;

  [ComVisible(false)]
  public sealed class UpdateManager
  {
    #region Statics

    public static UpdateManager Instance { get; } = new UpdateManager();

    #endregion

    private UpdateManager()
    {
    }

    public NauConfigurations Config { get; } = new NauConfigurations();
  }
}
