using System;
using System.Reflection;
using System.Linq;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class AssemblyHelper
    {
        /// <summary>
        /// Get the location of the assembly which is calling the GetExecutingAssemblyPath method
        /// </summary>
        /// <returns></returns>
        public static string GetExecutingAssemblyPath()
        {
            // GetExecutingAssembly here is the assembly that contains this helper, not the
            // caller's assembly.
            return GetAssemblyPath(Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Get the location of the assembly which is calling the GetCallingAssemblyPath method
        /// </summary>
        /// <returns></returns>
        public static string GetCallingAssemblyPath()
        {
            // GetCallingAssembly resolves to whatever assembly called this method. If the JIT
            // inlines this call, the reported caller can change.
            return GetAssemblyPath(Assembly.GetCallingAssembly());
        }

        /// <summary>
        ///     Retrieves the version of the Executing Assembly.
        ///     Of little use, as it is the HelperLibrary version, use GetCallingAssemblyVersion() or GetAssemblyVersion() instead.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Of little use, as it is the HelperLibrary version, use GetCallingAssemblyVersion() or GetAssemblyVersion() instead.")]
        public static string GetExecutingAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Retrieves the version of the Calling Assembly.
        /// </summary>
        /// <returns></returns>
        public static string GetCallingAssemblyVersion()
        {
            return Assembly.GetCallingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Retrieves the version of the assembly.
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static string GetAssemblyVersion(this Assembly assembly)
        {
            // Unlike GetAppInfo, this assumes Version is non-null.
            return assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Retrieves the fully qualified path to the passed in Assembly.
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static string GetAssemblyPath(this Assembly assembly)
        {
            // CodeBase is a file URI. Its path is escaped, so "%20" must be unescaped back to a
            // space before it is used as a file path.
            var uri = new UriBuilder(assembly.CodeBase);
            string path = System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));

            if (!string.IsNullOrEmpty(uri.Host))
            {
                path = @"\\" + uri.Host + path;
            }

            // Returns the directory, not the file.
            return path;
        }

        /// <summary>
        ///     Retrieves the copyright of the Executing Assembly.
        ///     Of little use, as it is the HelperLibrary version, use GetCallingAssemblyCopyright() or GetAssemblyCopyright() instead
        /// </summary>
        /// <returns></returns>
        [Obsolete("Of little use, as it is the HelperLibrary version, use GetCallingAssemblyCopyright() or GetAssemblyCopyright() instead")]
        public static string GetExecutingAssemblyCopyright()
        {
            return GetAssemblyCopyright(Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Retrieves the Copyright of the Calling Assembly.
        /// </summary>
        /// <returns></returns>
        public static string GetCallingAssemblyCopyright()
        {
            return GetAssemblyCopyright(Assembly.GetCallingAssembly());
        }

        /// <summary>
        ///     Retrieves the copyright of the Assembly
        /// </summary>
        /// <returns></returns>
        public static string GetAssemblyCopyright(this Assembly assembly)
        {
            //Default copyright
            string copyright = string.Empty;

            //Attempt to get the assembly copyright
            var copyrightAttributes = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

            //If the copyright is not null set it, otherwise it is the empty string.
            if (copyrightAttributes.Any())
            {
                copyright = ((AssemblyCopyrightAttribute)copyrightAttributes[0]).Copyright;
            }

            //Return Copyright
            return copyright;
        }

        /// <summary>
        ///     Retrieves the Name, Version, Copyright, and Path of the assembly passed in
        /// </summary>
        /// <param name="assembly">Assembly to get information from</param>
        /// <returns>Information from the assembly</returns>
        public static AppInfo GetAppInfo(Assembly assembly = null)
        {
            // GetEntryAssembly can be null, for example under an unmanaged host, so the chain
            // falls back to the caller and then to this helper.
            if (assembly == null)
            {
                assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly() ?? Assembly.GetExecutingAssembly();
            }

            if (assembly == null)
            {
                return new AppInfo(string.Empty, string.Empty, string.Empty, string.Empty);
            }

            var assemblyName = assembly.GetName();
            string appname = assemblyName.Name ?? string.Empty;
            // Version can be null, so an empty string is used instead of throwing.
            string appversion = assemblyName.Version?.ToString() ?? string.Empty;
            string copyright;
            if (assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false).FirstOrDefault() is AssemblyCopyrightAttribute copyrightAttribute)
            {
                copyright = copyrightAttribute.Copyright;
            }
            else
            {
                // The fallback text carries the current year, so its value changes from one year
                // to the next.
                copyright = $"Copyright (C) {DateTime.Now.Year} Northwind Labs";
            }

            // Location is the full file path including the file name, unlike GetAssemblyPath,
            // which returns the directory. It is empty for assemblies loaded from bytes.
            string path = assembly.Location;

            return new AppInfo(appname, appversion, copyright, path);
        }

        /// <summary>
        ///     Class which contains information about the Application
        /// </summary>
        public class AppInfo
        {
            /// <summary>
            ///     Application's Name
            /// </summary>
            public readonly string Name;

            /// <summary>
            ///     Application's Version
            /// </summary>
            public readonly string Version;

            /// <summary>
            ///     Application's Copyright
            /// </summary>
            public readonly string Copyright;

            /// <summary>
            ///     Fully Qualified Path to the Application
            /// </summary>
            public readonly string Path;

            /// <summary>
            ///     Stores Information about the Application
            /// </summary>
            /// <param name="name">Application Name</param>
            /// <param name="version">Application Version</param>
            /// <param name="copyright">Application Copyright</param>
            /// <param name="path">Application Directory Path</param>
            public AppInfo(string name, string version, string copyright, string path)
            {
                this.Name = name;
                this.Version = version;
                this.Copyright = copyright;
                this.Path = path;
            }
        }
    }
}
