/*
 * This is the host entry point: on load it runs LoadSharedDlls.Patch for the current domain, then
 * the license bootstrap, which starts the xref-offset application; on unload it calls Shutdown.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using System;
using System.Reflection;
using System.Windows.Forms;

using XrefOffset;



public class StartUp_Class_0 : Teigha.Runtime.IExtensionApplication
{
    void Teigha.Runtime.IExtensionApplication.Initialize()
    {
        LoadSharedAssemblies.LoadSharedDlls.Patch(AppDomain.CurrentDomain, Assembly.GetExecutingAssembly());
        global::PluginHost.LicenseBootstrap.InitializeLicense();
    }
    void Teigha.Runtime.IExtensionApplication.Terminate()
    {
        global::PluginHost.LicenseBootstrap.Shutdown();
    }
}
