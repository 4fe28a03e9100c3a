namespace NAppUpdate.Framework.Utils
{
  using System.IO;
  using System.Runtime.InteropServices;

  [ComVisible(false)]
  public static class FileSystem
  {
    /// <summary>
    /// Creates the folders that the file path needs.
    /// </summary>
    public static void CreateDirectoryStructure(string filePath)
    {
      string directoryPath = Path.GetDirectoryName(filePath);
      if (!string.IsNullOrEmpty(directoryPath))
      {
        Directory.CreateDirectory(directoryPath);
      }
    }
  }
}
