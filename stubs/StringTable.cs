// Stand-in for the product's string table, which is not part of this source. It decodes nothing:
// each string is given back as its own number, so the code runs and its log lines name the ids.
namespace SqlSmashBootstrapper
{
  using System.Globalization;

  internal static class StringTable
  {
    #region Internals

    internal static string Get(int id) => id.ToString(CultureInfo.InvariantCulture);

    #endregion
  }
}
