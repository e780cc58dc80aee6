/*
 * Reads the assembly's informational version and drops any build metadata after '+', so
 * "1.2.3+abc" becomes "1.2.3"; a missing or blank value yields "0.0.0".
 */
using System.Reflection;

namespace ShrinkIt;

internal static class AppVersion
{
    public static string Current
    {
        get
        {
            var info = Assembly
                .GetExecutingAssembly()
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
                .InformationalVersion;

            if (string.IsNullOrWhiteSpace(info))
            {
                return "0.0.0";
            }

            var plus = info.IndexOf('+');
            return plus < 0 ? info : info[..plus];
        }
    }
}
