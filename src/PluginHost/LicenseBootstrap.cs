/*
 * Creates the license object once and then starts the xref-offset application. InitializeLicense
 * fills a FENROTOR_World.LicenseOptions value from string-table entries, the assembly's product
 * name and version, the host COM application, a 15-day trial and the assembly's folder. It stores
 * the result in the static License field, which XrefOffsetApplication later checks against
 * ValidStatus.
 */
using System.IO;
using System.Reflection;

namespace PluginHost
{
    internal class LicenseBootstrap
    {
        internal static FENROTOR_World.License License;

        internal static void InitializeLicense()
        {
            // Once License is set, later calls return here, so the xref-offset application is
            // initialized only on the first call.
            if (License != null)
                return;

            FENROTOR_World.LicenseOptions options = default(FENROTOR_World.LicenseOptions);
            options.iCode = global::Text.StringTable.LoadString00();
            options.ProductName = GetAssemblyInfo().ProductName;
            options.ProductVersion = GetAssemblyInfo().Version;
            options.AcadAppCOM = Bricscad.ApplicationServices.Application.AcadApplication;
            options.SpecialKey = global::Text.StringTable.LoadString01();
            options.TrialLimit = 15;
            options.TrialMode = FENROTOR_World.License.TrialMode.Days;
            string location = Assembly.GetExecutingAssembly().Location;
            options.AppPath = Path.GetDirectoryName(location);
            License = FENROTOR_World.License.NewLicense(options, global::Text.StringTable.LoadString02());
            // This runs after License is assigned because InitializeApplication calls
            // License.CheckLicenseOrTrial and would fail on a null field.
            XrefOffset.XrefOffsetApplication.InitializeApplication();
        }

        private static Microsoft.VisualBasic.ApplicationServices.AssemblyInfo GetAssemblyInfo()
        {
            return new Microsoft.VisualBasic.ApplicationServices.AssemblyInfo(Assembly.GetExecutingAssembly());
        }

        internal static void Shutdown()
        {
        }

        internal static string ValidStatus = global::Text.StringTable.LoadString03();
    }
}
