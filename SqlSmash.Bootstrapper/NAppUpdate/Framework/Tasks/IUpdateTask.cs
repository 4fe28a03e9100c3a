/*
 * Declares one unit of update work that carries a description, its own conditions and an execution
 * status. It raises progress events, is prepared from an update source, is executed in a cold or
 * non-cold run, and can be rolled back.
 */
namespace NAppUpdate.Framework.Tasks
{
  using System.Runtime.InteropServices;

  using NAppUpdate.Framework.Common;
  using NAppUpdate.Framework.Conditions;
  using NAppUpdate.Framework.Sources;

  [ComVisible(false)]
  public interface IUpdateTask : INauFieldsHolder
  {
    string Description { get; set; }
    BooleanCondition UpdateConditions { get; set; }

    // Pending, FailedToPrepare, Prepared, Successful, Failed
    TaskExecutionStatus ExecutionStatus { get; set; }
    event ReportProgressDelegate ProgressDelegate;

    void Prepare(IUpdateSource source);

    TaskExecutionStatus Execute(bool coldRun);

    bool Rollback();
  }
}
