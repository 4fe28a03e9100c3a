/*
 * Lets a task class carry extra names; one class may repeat it, each instance keeping one Alias.
 */
namespace NAppUpdate.Framework.Tasks
{
  using System;
  using System.Runtime.InteropServices;

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  [ComVisible(false)]
  public class UpdateTaskAliasAttribute : Attribute
  {
    public UpdateTaskAliasAttribute(string alias)
    {
      Alias = alias;
    }

    public string Alias { get; }
  }
}
