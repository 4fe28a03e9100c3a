/*
 * Answers whether the current Windows user may write to a folder by reading the folder's access
 * rules and matching each one against the user's own SID and group SIDs.
 * HaveWritePermissionsForFolder accepts a directory or a file path and reduces a file path to its
 * parent directory before the check. A matching deny rule for write data outweighs any matching
 * allow rule.
 */
namespace NAppUpdate.Framework.Utils
{
  using System;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Security.AccessControl;
  using System.Security.Principal;

  [ComVisible(false)]
  public static class PermissionsCheck
  {
    // read when asked, so that IsDirectory works where the runtime has no Windows identity
    private static IdentityReferenceCollection UserGroups => WindowsIdentity.GetCurrent().Groups;
    /// <summary>
    /// Read again on each access, like UserGroups, and compared as a SID string with the value of
    /// each rule's identity.
    /// </summary>
    private static string UserSid => WindowsIdentity.GetCurrent().User.Value;

    /// <summary>
    /// Described in detail here: http://support.microsoft.com/kb/310316
    /// </summary>
    /// <param name = "path"></param>
    /// <returns></returns>
    public static bool IsDirectory(string path)
    {
      // A path that does not exist returns false, so HaveWritePermissionsForFolder treats it as a
      // file and checks its parent directory instead.
      if (!Directory.Exists(path))
      {
        return false;
      }

      FileAttributes attributes = File.GetAttributes(path);
      return (attributes & FileAttributes.Directory) == FileAttributes.Directory;
    }

    public static bool HaveWritePermissionsForFolder(string path)
    {
      string dirPath = IsDirectory(path) ? path : Path.GetDirectoryName(path);
      return HaveWritePermissionsForFileOrFolder(dirPath);
    }

    public static bool HaveWritePermissionsForFileOrFolder(string path)
    {
      // Explicit and inherited rules are both included, and identities come back as
      // SecurityIdentifier so they can be compared with the group list and the user SID.
      AuthorizationRuleCollection acl =
        Directory.GetAccessControl(path).GetAccessRules(true, true, typeof(SecurityIdentifier));

      bool allow = false;
      bool deny = false;
      // A rule counts only if its rights contain the whole WriteData bit and it names the user or
      // one of the user's groups; both flags only ever turn on, so the order of the rules does not
      // change the result.
      foreach (FileSystemAccessRule rule in acl)
      {
        if ((rule.AccessControlType == AccessControlType.Deny) &&
            ((rule.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData))
          if ((UserGroups.Contains(rule.IdentityReference)) || (rule.IdentityReference.Value == UserSid)) deny = true;

        if ((rule.AccessControlType == AccessControlType.Allow) &&
            ((rule.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData))
          if ((UserGroups.Contains(rule.IdentityReference)) || (rule.IdentityReference.Value == UserSid)) allow = true;
      }

      // No matching allow rule gives false, and one matching deny gives false even when an allow
      // also matched.
      return allow && !deny;
    }
  }
}
