using System.Reflection;

namespace SOLNOTEC.License
{
    public static class SOLNOTECLicenseFiles
    {
        // The file version the driver's assembly carries, empty when it carries none.
        public static string driverVersion(Assembly assembly)
        {
            return assembly?.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? string.Empty;
        }
    }
}
