/*
 * Declares where updates come from: one call returns the feed text, and another fetches a file
 * while reporting progress through a callback.
 */
namespace NAppUpdate.Framework.Sources
{
  using System;
  using System.Runtime.InteropServices;

  using NAppUpdate.Framework.Common;

  [ComVisible(false)]
  public interface IUpdateSource
  {
    string GetUpdatesFeed();
    bool GetData(string filePath, string basePath, Action<UpdateProgressInfo> onProgress, ref string tempLocation);
  }
}
