/*
 * Declares a reader that turns the text of an update feed into a list of update tasks.
 */
namespace NAppUpdate.Framework.FeedReaders
{
  using System.Collections.Generic;
  using System.Runtime.InteropServices;

  using NAppUpdate.Framework.Tasks;

  [ComVisible(false)]
  public interface IUpdateFeedReader
  {
    IList<IUpdateTask> Read(string feed);
  }
}
