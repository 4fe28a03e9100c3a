/*
 * Declares a condition that is tested against one update task, where IsMet answers whether it
 * holds for that task.
 */
namespace NAppUpdate.Framework.Conditions
{
  using System.Runtime.InteropServices;

  using NAppUpdate.Framework.Common;
  using NAppUpdate.Framework.Tasks;

  [ComVisible(false)]
  public interface IUpdateCondition : INauFieldsHolder
  {
    bool IsMet(IUpdateTask task);
  }
}
