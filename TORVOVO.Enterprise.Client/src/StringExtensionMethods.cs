/*
 * Maps null or blank strings to empty, leaving any other string unchanged.
 */
namespace TORVOVO.Enterprise.Client {
  internal static class StringExtensionMethods {
    internal static string ForMsg(this string source) {
      if (string.IsNullOrWhiteSpace(source))
        return string.Empty;
      return source;
    }
  }
}
