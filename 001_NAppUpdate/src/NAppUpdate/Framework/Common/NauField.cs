namespace NAppUpdate.Framework.Common
{
  using System;
  using System.Runtime.InteropServices;

  [Serializable]
  [ComVisible(false)]
  public delegate void ReportProgressDelegate(UpdateProgressInfo currentStatus);
}
