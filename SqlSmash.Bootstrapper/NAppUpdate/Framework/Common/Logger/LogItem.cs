/*
 * Declares a serializable log entry type, hidden from COM, without members.
 */
namespace NAppUpdate.Framework.Common.Logger
{
  using System;
  using System.Runtime.InteropServices;

  [Serializable]
  [ComVisible(false)]
  public class LogItem
  {
  }
}
