/*
 * Lets a condition class carry extra names; one class may repeat it, each instance keeping one
 * Alias.
 */
namespace NAppUpdate.Framework.Conditions
{
  using System;
  using System.Runtime.InteropServices;

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  [ComVisible(false)]
  public class UpdateConditionAliasAttribute : Attribute
  {
    public UpdateConditionAliasAttribute(string alias)
    {
      Alias = alias;
    }

    public string Alias { get; }
  }
}
