/*
 * Uses reflection to connect feed data with update types. It indexes an assembly's task and
 * condition types by class name and by alias, copies string field values onto properties marked
 * with NauFieldAttribute, and reads a public property by its name.
 */
namespace NAppUpdate.Framework.Utils
{
  using System;
  using System.Collections.Generic;
  using System.Reflection;
  using System.Runtime.InteropServices;

  using NAppUpdate.Framework.Common;
  using NAppUpdate.Framework.Conditions;
  using NAppUpdate.Framework.Tasks;

  using SqlSmashBootstrapper;

  [ComVisible(false)]
  public static class Reflection
  {
    #region Internals

    /// <summary>
    /// The interfaces themselves and any abstract implementers also pass the IsAssignableFrom test
    /// and get entries. Dictionary.Add throws on a duplicate key, so a name or alias already
    /// present ends the scan with an exception. A type that implements both interfaces is
    /// registered only as a task, because of the else branch.
    /// </summary>
    internal static void ExtractTaskAndConditionTypes(Assembly assembly,
                                                      Dictionary<string, Type> tasks,
                                                      Dictionary<string, Type> conditions)
    {
      foreach (Type t in assembly.GetTypes())
        if (typeof(IUpdateTask).IsAssignableFrom(t))
        {
          tasks.Add(t.Name, t);
          var aliases = (UpdateTaskAliasAttribute[])t.GetCustomAttributes(typeof(UpdateTaskAliasAttribute), false);
          foreach (var a in aliases) tasks.Add(a.Alias, t);
        }
        else if (typeof(IUpdateCondition).IsAssignableFrom(t))
        {
          conditions.Add(t.Name, t);
          var aliases = (UpdateConditionAliasAttribute[])t.GetCustomAttributes(typeof(UpdateConditionAliasAttribute), false);
          foreach (var a in aliases) conditions.Add(a.Alias, t);
        }
    }

    /// <summary>
    /// Matches each property by its attribute's alias, not by its name. Properties without the
    /// attribute, or whose alias is missing from fields, are left unchanged.
    /// </summary>
    internal static void ExtractFields(INauFieldsHolder item, Dictionary<string, string> fields)
    {
      PropertyInfo[] properties = item.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
      string value = string.Empty;
      foreach (PropertyInfo prop in properties)
      {
        object[] custom = prop.GetCustomAttributes(typeof(NauFieldAttribute), false);
        if (custom.Length == 1)
        {
          var fieldAttr = ((NauFieldAttribute)custom[0]);
          if (fields.TryGetValue(fieldAttr.Alias, out value))
            if (prop.PropertyType == typeof(string))
              prop.SetValue(item, value, null);
            else if (prop.PropertyType == typeof(DateTime))
            {
              // A string that parses as a date wins. Otherwise an integer is taken as a Windows
              // file time, and one that is out of range is dropped by the empty catch.
              var dateTimeValue = DateTime.MaxValue;
              long fileTimeValue = long.MaxValue;
              if (DateTime.TryParse(value, out dateTimeValue))
                prop.SetValue(item, dateTimeValue, null);
              else if (long.TryParse(value, out fileTimeValue))
              {
                try
                {
                  dateTimeValue = DateTime.FromFileTime(fileTimeValue);
                  prop.SetValue(item, dateTimeValue, null);
                }
                catch
                {
                }
              }
            }
            else if (prop.PropertyType.IsEnum)
            {
              // Enum.Parse is case-sensitive and also accepts numeric strings; an unknown name
              // throws out to the caller.
              object enumProperty = Enum.Parse(prop.PropertyType, value);
              if (enumProperty != null) prop.SetValue(item, enumProperty, null);
            }
            else
            {
              // Other types use a public Parse(string) if they have one. For example, an int
              // property with the value "42" gets int.Parse("42") = 42, and types without such a
              // method are skipped.
              MethodInfo mi = prop.PropertyType.GetMethod("Parse", new[] { typeof(string) });
              if (mi != null)
              {
                object newValue = mi.Invoke(null, new object[] { value });
                if (newValue != null) prop.SetValue(item, newValue, null);
              }
            }
        }
      }
    }

    /// <summary>
    /// Looks up a public instance property by its own name, not by its NauField alias, and returns
    /// null when no such property exists.
    /// </summary>
    internal static object GetField(INauFieldsHolder item, string alias)
    {
      PropertyInfo propInfo = item.GetType().GetProperty(alias, BindingFlags.Instance | BindingFlags.Public);
      if (propInfo == null) return null;
      return propInfo.GetValue(item, null);
    }

    #endregion
  }
}
