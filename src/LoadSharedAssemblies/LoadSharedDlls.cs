using System;
using System.IO;
using System.Reflection;

namespace LoadSharedAssemblies
{
    internal class LoadSharedDlls
    {
        /// <summary>
        /// Lets the domain find an assembly that it cannot resolve in the folder of the given
        /// assembly, when the file is there.
        /// </summary>
        internal static void Patch(AppDomain domain, Assembly assembly)
        {
            string folder = Path.GetDirectoryName(assembly.Location);
            domain.AssemblyResolve += delegate(object sender, ResolveEventArgs e)
            {
                string file = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
        }
    }
}
