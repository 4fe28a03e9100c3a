/*
 * Declares the callback type that tasks use to report progress with an UpdateProgressInfo, and a
 * property attribute holding the alias under which a feed value is copied onto that property.
 */
namespace NAppUpdate.Framework.Common
{
  using System;
  using System.Runtime.InteropServices;

  [Serializable]
  [ComVisible(false)]
  public delegate void ReportProgressDelegate(UpdateProgressInfo currentStatus);

  [AttributeUsage(AttributeTargets.Property)]
  [ComVisible(false)]
  public class NauFieldAttribute : Attribute
  {
    public NauFieldAttribute(string alias)
    {
      Alias = alias;
    }

    public string Alias { get; }
  }
}
