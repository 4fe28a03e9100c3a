/*
 * Declares a serializable condition type, hidden from COM, without members.
 */
namespace NAppUpdate.Framework.Conditions
{
  using System;
  using System.Runtime.InteropServices;

  [Serializable]
  [ComVisible(false)]
  public class BooleanCondition
  {
  }
}
