/*
 * Exposes two fields of the nested ServeDto as read-write properties: a pipe file handle and an
 * int that PipeConnectSucceeded names.
 */
namespace NAppUpdate.Framework.Utils
{
  using Microsoft.Win32.SafeHandles;

  internal static partial class NauIpc
  {
    private sealed partial class ServeDto
    {
      public SafeFileHandle PipeHandle
      {
        get => _mPipeHandle;
        set => _mPipeHandle = value;
      }

      public int PipeConnectSucceeded
      {
        get => _mPipeConnectSucceeded;
        set => _mPipeConnectSucceeded = value;
      }
    }
  }
}
