/*
 * Tests the update framework's reflection helpers, its IPC resource copying and its folder check,
 * using a sample task and condition declared here. CopyTask and ExistsCondition each carry an
 * alias, and CopyTask's four NauField properties of different types show how ExtractFields turns
 * feed text into values. The cold-update test changes the shared UpdateManager.Instance.Config and
 * resets it in finally, so other tests see no dependency list.
 */
namespace SqlSmashTests
{
  using System;
  using System.Collections.Generic;
  using System.IO;

  using NAppUpdate.Framework;
  using NAppUpdate.Framework.Common;
  using NAppUpdate.Framework.Conditions;
  using NAppUpdate.Framework.Sources;
  using NAppUpdate.Framework.Tasks;
  using NAppUpdate.Framework.Utils;

  using Xunit;

  /// <summary>
  /// The first test expects this class under both its class name and "copy".
  /// </summary>
  [UpdateTaskAlias("copy")]
  public class CopyTask : IUpdateTask
  {
    /// <summary>
    /// Feed keys match the NauField alias, so "name" sets Name.
    /// </summary>
    [NauField("name")]
    public string Name { get; set; }

    [NauField("date")]
    public DateTime Date { get; set; }

    [NauField("status")]
    public TaskExecutionStatus Status { get; set; }

    [NauField("version")]
    public Version Version { get; set; }

    public string Description { get; set; }
    public BooleanCondition UpdateConditions { get; set; }
    public TaskExecutionStatus ExecutionStatus { get; set; }

    /// <summary>
    /// Empty accessors: handlers are dropped and no progress is ever raised.
    /// </summary>
    public event ReportProgressDelegate ProgressDelegate { add { } remove { } }

    public void Prepare(IUpdateSource source)
    {
    }

    /// <summary>
    /// Returns whatever ExecutionStatus holds, so a test sets the result by setting that property.
    /// </summary>
    public TaskExecutionStatus Execute(bool coldRun) => ExecutionStatus;

    public bool Rollback() => true;
  }

  [UpdateConditionAlias("exists")]
  public class ExistsCondition : IUpdateCondition
  {
    /// <summary>
    /// Met for every task.
    /// </summary>
    public bool IsMet(IUpdateTask task) => true;
  }

  /// <summary>
  /// The update framework's own parts that the add-in folder carries.
  /// </summary>
  public class NAppUpdateTests
  {
    #region Tasks and conditions

    [Fact]
    public void TasksAndConditionsAreFoundByNameAndAlias()
    {
      var tasks = new Dictionary<string, Type>();
      var conditions = new Dictionary<string, Type>();

      // Scans this test assembly; each type lands in the dictionary for its interface, keyed both
      // by class name and by alias.
      Reflection.ExtractTaskAndConditionTypes(typeof(CopyTask).Assembly, tasks, conditions);

      Assert.Equal(new Dictionary<string, Type> { { "CopyTask", typeof(CopyTask) }, { "copy", typeof(CopyTask) } }, tasks);
      Assert.Equal(new Dictionary<string, Type> { { "ExistsCondition", typeof(ExistsCondition) }, { "exists", typeof(ExistsCondition) } },
                   conditions);
    }

    #endregion
    #region Feed fields

    [Fact]
    public void FeedFieldsAreSetByAliasInTheirPropertysType()
    {
      var task = new CopyTask();

      // Every value arrives as a string; the assertions below expect each one converted to its
      // property's type, including an enum by name and a Version.
      Reflection.ExtractFields(task, new Dictionary<string, string>
      {
        { "name", "setup.exe" }, { "date", "2024-05-06T07:08:09" }, { "status", "Prepared" }, { "version", "1.2.3" }
      });

      Assert.Equal("setup.exe", task.Name);
      Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), task.Date);
      Assert.Equal(TaskExecutionStatus.Prepared, task.Status);
      Assert.Equal(new Version(1, 2, 3), task.Version);
      // GetField looks up by property name and gives null for a name that has no property.
      Assert.Equal("setup.exe", Reflection.GetField(task, "Name"));
      Assert.Null(Reflection.GetField(task, "Missing"));
    }

    [Fact]
    public void DatesAreReadAsTextOrFileTimeAndOtherwiseLeftAsTheyWere()
    {
      var task = new CopyTask();

      // A date made only of digits is read as a Windows file time, which is why FromFileTime gives
      // the expected value.
      Reflection.ExtractFields(task, new Dictionary<string, string> { { "date", "131000000000000000" } });
      Assert.Equal(DateTime.FromFileTime(131000000000000000), task.Date);

      // Text that parses neither way leaves the previous date in place instead of throwing or
      // resetting it.
      Reflection.ExtractFields(task, new Dictionary<string, string> { { "date", "next tuesday" } });
      Assert.Equal(DateTime.FromFileTime(131000000000000000), task.Date);
    }

    #endregion
    #region Cold update

    [Fact]
    public void ColdUpdateFolderHoldsTheBootstrapperTheFrameworkAndTheDependenciesThatExist()
    {
      // The framework assembly's folder is the source: the dependency is written under a subfolder
      // there, so the target must keep its relative path.
      string ourDir = Path.GetDirectoryName(typeof(UpdateManager).Assembly.Location);
      string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      string dependency = Path.Combine("ColdUpdateDependencies", "dependency.dll");
      Directory.CreateDirectory(Path.Combine(ourDir, "ColdUpdateDependencies"));
      File.WriteAllText(Path.Combine(ourDir, dependency), "dependency");
      // Missing.dll has no file, so it checks that an absent dependency is skipped rather than
      // copied or thrown on.
      UpdateManager.Instance.Config.DependenciesForColdUpdate = new List<string> { dependency, "Missing.dll" };
      try
      {
        NauIpc.WriteIpcResources(target, "bootstrapper.exe");
      }
      finally
      {
        // Reset even when the write fails, because Instance is shared by every test in the
        // process.
        UpdateManager.Instance.Config.DependenciesForColdUpdate = null;
      }

      // The bootstrapper name receives the framework assembly's own bytes.
      Assert.Equal(File.ReadAllBytes(typeof(UpdateManager).Assembly.Location),
                   File.ReadAllBytes(Path.Combine(target, "bootstrapper.exe")));
      Assert.True(File.Exists(Path.Combine(target, "NAppUpdate.Framework.dll")));
      Assert.Equal("dependency", File.ReadAllText(Path.Combine(target, dependency)));
      Assert.False(File.Exists(Path.Combine(target, "Missing.dll")));
      Directory.Delete(target, true);
    }

    #endregion
    #region Permissions

    [Fact]
    public void IsDirectoryOnlyForAnExistingFolder()
    {
      // GetTempFileName creates a real empty file, so the second check sees an existing path that
      // is not a folder.
      string file = Path.GetTempFileName();

      Assert.True(PermissionsCheck.IsDirectory(Path.GetTempPath()));
      Assert.False(PermissionsCheck.IsDirectory(file));
      // A path that does not exist is not a directory either.
      Assert.False(PermissionsCheck.IsDirectory(file + ".missing"));
      File.Delete(file);
    }

    #endregion
  }
}
