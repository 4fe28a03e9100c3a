namespace NAppUpdate.Framework.Common
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.InteropServices;

  [Serializable]
  [ComVisible(false)]
  public class NauConfigurations
  {
    /// <summary>
    /// Files that the cold update needs beside the framework, relative to the framework's folder.
    /// </summary>
    public List<string> DependenciesForColdUpdate { get; set; }
  }
}
