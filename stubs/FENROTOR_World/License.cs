// Stand-in for the licence library FENROTOR_World, which can't be had here. It holds no keys and
// no trial: every check answers a refusal, whatever the options.
using System;

namespace FENROTOR_World
{
    public struct LicenseOptions
    {
        public string iCode;
        public string ProductName;
        public string SpecialKey;
        public string AppPath;
        public Version ProductVersion;
        public object AcadAppCOM;
        public int TrialLimit;
        public License.TrialMode TrialMode;
    }

    public class License
    {
        public enum TrialMode { Days }

        const string Refused = "Not licensed: this stand-in refuses every licence and trial.";

        public static License NewLicense(LicenseOptions options, string productKey)
        {
            return new License();
        }

        public string CheckLicenseOrTrial(bool showDialog, ref int trialDaysLeft, bool silent)
        {
            trialDaysLeft = 0;
            return Refused;
        }

        public string Licensed(bool showDialog, bool online, bool silent)
        {
            return Refused;
        }
    }
}
