/*
 * Lists the states a task can be in, including two outcomes that ask for an application restart,
 * one of them privileged.
 */
namespace NAppUpdate.Framework.Tasks
{
  using System;
  using System.Runtime.InteropServices;

  [Serializable]
  [ComVisible(false)]
  public enum TaskExecutionStatus
  {
    Pending,
    FailedToPrepare,
    Prepared,
    Successful,
    Failed,
    RequiresAppRestart,
    RequiresPrivilegedAppRestart
  }
}
