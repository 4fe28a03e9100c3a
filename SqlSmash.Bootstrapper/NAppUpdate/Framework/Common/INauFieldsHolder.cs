namespace NAppUpdate.Framework.Common
{
  using System.Runtime.InteropServices;

  /// <summary>
  /// Marks a type whose [NauField] properties are set from the update feed.
  /// </summary>
  [ComVisible(false)]
  public interface INauFieldsHolder
  {
  }
}
