/*
 * Declares a serializable progress type, hidden from COM, without members.
 */
namespace NAppUpdate.Framework.Common
{
  using System;
  using System.Runtime.InteropServices;

  [Serializable]
  [ComVisible(false)]
  public class UpdateProgressInfo
  {
  }
}
