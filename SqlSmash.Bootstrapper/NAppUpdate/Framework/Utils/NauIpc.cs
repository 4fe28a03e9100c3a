namespace NAppUpdate.Framework.Utils
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Runtime.Serialization.Formatters.Binary;
  using System.Threading;

  using Microsoft.Win32.SafeHandles;

  using NAppUpdate.Framework.Common;
  using NAppUpdate.Framework.Tasks;
  using NAppUpdate.Framework.Common.Logger;

  using SqlSmashBootstrapper;

  internal static partial class NauIpc
  {
    #region Kernel32

    [DllImport("Kernel32.dll", SetLastError = true)]
    private static extern SafeFileHandle CreateNamedPipe(
      string lpName,
      uint   dwOpenMode,
      uint   dwPipeMode,
      uint   nMaxInstances,
      uint   nOutBufferSize,
      uint   nInBufferSize,
      uint   nDefaultTimeOut,
      IntPtr lpSecurityAttributes);

    [DllImport("Kernel32.dll", SetLastError = true)]
    private static extern int ConnectNamedPipe(SafeFileHandle handle, IntPtr lpOverlapped);

    [DllImport("Kernel32.dll", SetLastError = true)]
    private static extern SafeFileHandle CreateFile(
      string   lpFileName,
      uint     dwDesireAccess,
      uint     dwShareMode,
      IntPtr   lpSecurityAttributes,
      uint     dwCreationDisposition,
      uint     dwFlagsAndAttributes,
      IntPtr   hTemplateFile);

    #endregion
    #region Internals

    internal static uint PipeBufferSize = 4096;
    internal static string BuildPipeFullPath(string pipeName)
    {
      return string.Format("\\\\.\\pipe\\{0}", pipeName);
    }

    #endregion

    public static Process Serve(NauDto dto, ProcessStartInfo psi, string pipeName)
    {
      var serveDto = new ServeDto();
      Process process;
      using (SafeFileHandle pipeHandle = CreateNamedPipe(BuildPipeFullPath(pipeName), 
                                                    0x40000000 /* FILE_FLAG_OVERLAPPED */ | 2 /* PIPE_ACCESS_OUTBOUND */, 
                                                    0 /* PIPE_TYPE_BYTE | PIPE_WAIT */,
                                                    1,
                                                    PipeBufferSize,
                                                    PipeBufferSize, 
                                                    0, 
                                                    IntPtr.Zero))
      {
        serveDto.PipeHandle = pipeHandle;

        // one-time pipe is created, don't continue if that failed for whatever reason
        if (serveDto.PipeHandle.IsInvalid)
        {
          return null;
        }

        try
        {
          process = Process.Start(psi);
        }
        catch (Win32Exception)
        {
          return null;
        }

        // pipe has been created, no other thread will grab it now, async wait for connection
        ThreadPool.QueueUserWorkItem(PipeServeProc, serveDto);

        // sync wait for 10sec. (expected time to create the thread and call ConnectNamedPipe
        serveDto.WaitHandle.WaitOne(10000);

        // if we weren't connected, the server side didn't get the running process in the required time
        if (serveDto.PipeConnectSucceeded == 0)
        {
          return null;
        }

        // server-side is waiting for a signal that we're connected, blocking call in every case!
        using (var pipeFs = new FileStream(serveDto.PipeHandle, FileAccess.Write, (int)PipeBufferSize, true))
        {
          var formatter = new BinaryFormatter();
          formatter.Serialize(pipeFs, dto);
          pipeFs.Flush();
          pipeFs.Close();
        }
      }

      return process;
    }

    internal static void PipeServeProc(Object stateInfo)
    {
      if (stateInfo == null)
      {
        return;
      }

      var serveDto = (ServeDto)stateInfo;

      try
      {
        serveDto.PipeConnectSucceeded = ConnectNamedPipe(serveDto.PipeHandle, IntPtr.Zero);
      }
      catch
      {
        // ignored
      }

      serveDto.WaitHandle.Set();
    }

    /*
     * returns object of whichever type was serialized, and assumes the writer closes the stream thus interrupting the
     * io operation..., and accepted by the reader because somehow Flush on the stream performed before on the actual
     * write stream results in Write operation to be signaled as finished, and after Flush on this side it's assumed 
     * writer is done, not being strict on the serialization :D, in this case the server serializing a NauDto only.
     * */
    internal static object ReceiveIpcData(string pipeName)
    {
      using (SafeFileHandle pipeHandle = CreateFile(BuildPipeFullPath(pipeName), 0x80000000 /* GENERIC_READ */,
                                               0, IntPtr.Zero, 
                                               3 /* OPEN_EXISTING */, 
                                               0x40000000 /* FILE_FLAG_OVERLAPPED */,
                                               IntPtr.Zero))
      {
        if (pipeHandle.IsInvalid)
        {
          return null;
        }

        using (var pipeFs = new FileStream(pipeHandle, FileAccess.Read, (int)PipeBufferSize, true))
        {
          return new BinaryFormatter().Deserialize(pipeFs);
        }
      }
    }

    /*
     * creates the folder structure, writes the BL assembly, copies its dependencies.
     * */
    internal static void WriteIpcResources(string targetDirectoryPath, string bootstrapperFileName)
    {
      if (!Directory.Exists(targetDirectoryPath))
      {
        Directory.CreateDirectory(targetDirectoryPath);
      }

      using (var bw = new BinaryWriter(File.Open(Path.Combine(targetDirectoryPath, bootstrapperFileName), FileMode.Create)))
      {
        bw.Write(BootstrapperLogic.GetBootstrapperAssembly());
      }

      string ourPath = typeof(NauIpc).Assembly.Location;
      File.Copy(ourPath, Path.Combine(targetDirectoryPath, "NAppUpdate.Framework.dll"), true);

      string ourDir = Path.GetDirectoryName(ourPath) ?? string.Empty;

      if (UpdateManager.Instance.Config.DependenciesForColdUpdate == null)
      {
        return;
      }
      
      foreach (var d in UpdateManager.Instance.Config.DependenciesForColdUpdate)
      {
        string depFullPath = Path.Combine(ourDir, d);
        if (!File.Exists(depFullPath))
        {
          continue;
        }

        string copyFullPath = Path.Combine(targetDirectoryPath, d);
        FileSystem.CreateDirectoryStructure(copyFullPath);
        File.Copy(depFullPath, copyFullPath, true);
      }
    }

    [Serializable]
    internal sealed class NauDto
    {
      public NauConfigurations Configuration { get; set; }
      public IList<IUpdateTask> Tasks { get; set; }
      public List<LogItem> Log { get; set; }
      public string ExecutingProcess { get; set; }
      public string ExecutingProcessPipeName { get; set; }
      public bool ComClientMode { get; set; }
    }

    private sealed partial class ServeDto
    {
      public readonly EventWaitHandle WaitHandle = new ManualResetEvent(false);
      private int _mPipeConnectSucceeded;
      private SafeFileHandle _mPipeHandle;
    }
  }
}
