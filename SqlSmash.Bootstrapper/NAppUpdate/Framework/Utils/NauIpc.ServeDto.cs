namespace NAppUpdate.Framework.Utils
{
  using Microsoft.Win32.SafeHandles;

  internal static partial class NauIpc
  {
    private sealed partial class ServeDto
    {
      public void PipeHandleSet(SafeFileHandle pipeHandle) => _mPipeHandle = pipeHandle;

      public SafeFileHandle PipeHandle() => _mPipeHandle;

      public void PipeConnectSuccessSet(int pipeConnectSucceeded) => _mPipeConnectSucceeded = pipeConnectSucceeded;

      public int PipeConnectSuccessGet() => _mPipeConnectSucceeded;
    }
  }
}
