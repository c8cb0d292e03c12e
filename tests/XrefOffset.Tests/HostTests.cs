using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;
using Strings = Text.StringTable;

namespace XrefOffset.Tests
{
    /// <summary>
    /// Each test starts the host program (the CAD's stand-in) with the sample drawing, NETLOADs the
    /// built plug-in and types commands, as a user would. Picks: 5,0 a plain line; 20.5,0 the line
    /// of the block DOOR; 100,52 the xref's line with xdata; 88,50 the line of a block inside the
    /// xref; 5,20 the line of the dimension.
    /// </summary>
    public class HostTests
    {
        /// <summary>
        /// CodeBase, not Location, so the folder is the build output, where the host, plug-in and
        /// sample drawings lie, even when the runner shadow-copies the test assembly.
        /// </summary>
        static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(HostTests).Assembly.CodeBase).LocalPath);
        static readonly string NetLoad = "NETLOAD " + Path.Combine(Bin, "XrefOffset.dll");

        /// <summary>
        /// Quoted so a path with spaces stays one argument; the host strips the quotes.
        /// </summary>
        static string Drawing(string name) => "\"" + Path.Combine(Bin, "sample", name) + "\"";

        /// <summary>
        /// A fresh HOME for each run keeps settings that the plug-in saves from leaking between
        /// tests; only the XOFFSETLAYER test reuses one.
        /// </summary>
        static string NewHome() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        static string Host(string arguments, params string[] lines) => HostIn(NewHome(), null, null, arguments, lines);

        /// <summary>Runs the host, with that home folder, display and locale, to the end of the typed lines and answers what it printed.</summary>
        static string HostIn(string home, string display, string locale, string arguments, params string[] lines)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "Bricscad.exe") + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["HOME"] = home;
            if (display != null)
                start.EnvironmentVariables["DISPLAY"] = display;
            if (locale != null)
                start.EnvironmentVariables["LC_ALL"] = locale;
            using (Process host = Process.Start(start))
            {
                host.StandardInput.Write(string.Join("\n", lines) + "\n");
                // Closing input makes the host's ReadLine give null, so it ends even when no QUIT
                // is typed.
                host.StandardInput.Close();
                // Both streams are drained before waiting, so a full pipe can't stall the host
                // until the timeout.
                Task<string> output = host.StandardOutput.ReadToEndAsync(), errors = host.StandardError.ReadToEndAsync();
                // After 60 s the host is killed and the assert fails, with its error output as the
                // message.
                bool ended = host.WaitForExit(60000);
                if (!ended)
                    host.Kill();
                Assert.True(ended && host.ExitCode == 0, errors.Result);
                return output.Result;
            }
        }

        /// <summary>
        /// The pick point goes on the next line, as the answer to the object prompt.
        /// </summary>
        static string Offset(string point) => "OFFSET\n" + point;

        static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;

        /// <summary>
        /// The first form is for versions from 20.2.10 up.
        /// </summary>
        static string Banner(string version, bool first) =>
            first ? Strings.LoadString16() + version + Strings.LoadString17() : Strings.LoadString18() + version + Strings.LoadString19();

        [Fact]
        public void NetLoadStartsTheTrialAndHooksDocumentsOpenedLater()
        {
            string output = Host(Drawing("plan.txt"), NetLoad, "OPEN " + Drawing("plan.txt"), Offset("20.5,0"), "QUIT");

            Assert.Contains(Strings.LoadString15(), output);
            // Without --version the host reports 25.0.0.
            Assert.Equal(3, Count(output, Banner("25.0.0", true)));
            Assert.Contains("on layer BLOCKS (20,0,0) (21,0,0)\nObject", output);
        }

        [Fact]
        public void OverVersion25AMessageBoxShowsAndThePlugInStaysInactive()
        {
            // -displayfd 1 makes Xvfb print the display number it chose, read below.
            Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                string display = ":" + xvfb.StandardOutput.ReadLine();
                // --name takes a regular expression, hence the escape; --sync waits for the
                // message box and Return dismisses it, as a user would.
                ProcessStartInfo click = new ProcessStartInfo("xdotool", "search --sync --name \"" + Regex.Escape(Strings.LoadString11()) + "\" windowfocus key Return") { UseShellExecute = false };
                click.EnvironmentVariables["DISPLAY"] = display;
                using (Process user = Process.Start(click))
                {
                    // At version 26 the plug-in is inactive, so the pick gets the block reference
                    // itself, which stays in the drawing.
                    string output = HostIn(NewHome(), display, null, "--version 26.0.0 " + Drawing("plan.txt"), NetLoad, Offset("20.5,0"), "QUIT");

                    // A zero exit shows that the box appeared and was dismissed.
                    Assert.True(user.WaitForExit(10000) && user.ExitCode == 0);
                    Assert.DoesNotContain(Strings.LoadString15(), output);
                    Assert.Contains("BlockReference A on layer BLOCKS (20,0,0)\nObject A is still in the drawing: Yes", output);
                }
            }
            finally
            {
                // In finally, so the X server never outlives a failed test.
                xvfb.Kill();
            }
        }

        [Theory]
        [InlineData("25.9.0", null)]
        [InlineData("25.0.0", "de_DE.UTF-8")]
        public void AnyVersion25LoadsWhateverTheDecimalSeparator(string version, string locale)
        {
            string output = HostIn(NewHome(), null, locale, "--version " + version + " " + Drawing("plan.txt"), NetLoad, "QUIT");

            Assert.Contains(Strings.LoadString15(), output);
        }

        [Theory]
        [InlineData("20.3.5", true)]
        [InlineData("20.2.9", false)]
        public void TheBannerComparesTheWholeVersionWith20_2_10(string version, bool first)
        {
            string output = Host("--version " + version + " " + Drawing("plan.txt"), NetLoad, "QUIT");

            Assert.Contains(Banner(version, first), output);
        }

        [Fact]
        public void XOffsetLayerSavesTheChoiceAndEnterKeepsIt()
        {
            string home = NewHome(), current = Strings.LoadString05();
            // Typed in lower case; the second run shows it in its own case, so the answer is
            // matched ignoring case.
            string first = HostIn(home, null, null, Drawing("plan.txt"), NetLoad, "XOFFSETLAYER", current.ToLowerInvariant(), "QUIT");
            // The empty line is Enter at the prompt, which keeps the saved choice.
            string second = HostIn(home, null, null, Drawing("plan.txt"), NetLoad, "XOFFSETLAYER", "", Offset("100,52"), "QUIT");

            Assert.Contains("<" + Strings.LoadString06() + ">: ", first);
            Assert.Contains("<" + current + ">: ", second);
            // On the current layer, the copy from the xref keeps all its xdata.
            Assert.Contains("on layer 0 (100,50,0) (100,55,0) xdata 1001:SURVEY 1000:kerb 1070:3\n", second);
        }

        [Fact]
        public void OffsetGetsACopyOfTheNestedObjectOnItsSourceLayer()
        {
            string output = Host(Drawing("plan.txt"), NetLoad, Offset("5,0"), Offset("20.5,0"), Offset("100,52"), Offset("88,50"), "QUIT");
            // Only the Line objects that the commands went on with, in pick order.
            string[] got = output.Split('\n').Where(l => l.StartsWith("Line ")).ToArray();

            // A plain line is picked itself, not copied: handle 7, and it stays (the first "Yes"
            // below).
            Assert.Equal("Line 7 on layer WALLS (0,0,0) (10,0,0)", got[0]);
            // A layer-0 object takes its container's layer.
            Assert.EndsWith(" on layer BLOCKS (20,0,0) (21,0,0)", got[1]);
            // Xref layers come from the xref file; only the application names of the xdata stay.
            Assert.EndsWith(" on layer ROAD (100,50,0) (100,55,0) xdata 1001:SURVEY", got[2]);
            Assert.Contains(Strings.LoadString28() + "SITE|TREES", output);
            Assert.EndsWith(" on layer TREES (90,50,0) (86,50,0)", got[3]);
            // Every copy is erased after its command, so only the plain line remains.
            Assert.Equal(new[] { "Yes", "No", "No", "No" }, output.Split('\n').Where(l => l.StartsWith("Object ")).Select(l => l.Split(' ').Last()));
        }

        [Fact]
        public void XlineGetsACopyFromThePointThatThePointMonitorKept()
        {
            // Each XLINE takes the point on the next line.
            string output = Host(Drawing("plan.txt"), NetLoad, "XLINE\n5,20", "XLINE\n88,50", "QUIT");

            Assert.Contains(" on layer DIMS (0,20,0) (10,20,0)\nObject", output);
            Assert.Contains(" on layer TREES (90,50,0) (86,50,0)\nObject", output);
        }

        [Fact]
        public void CopiesAreErasedAfterTheCommandAndAnOpenXrefDrawingIsKept()
        {
            // The xref's own drawing is open as a second document; both picks still get a copy.
            string output = Host(Drawing("site.txt"), NetLoad, "OPEN " + Drawing("plan.txt"), Offset("100,52"), Offset("100,52"), "QUIT");

            Assert.Equal(2, Count(output, " on layer ROAD (100,50,0) (100,55,0)"));
            Assert.Equal(2, Count(output, "still in the drawing: No"));
        }

        [Fact]
        public void WithoutALicenceNestedPicksPastTheSixthAreRefused()
        {
            // Seven nested picks: the seventh is refused and the command goes on with the block
            // reference.
            string output = Host(Drawing("plan.txt"), NetLoad, string.Join("\n", Enumerable.Repeat(Offset("20.5,0"), 7)), "QUIT");

            Assert.Equal(6, Count(output, " on layer BLOCKS (20,0,0) (21,0,0)"));
            Assert.Contains(Strings.LoadString23() + "\nBlockReference A on layer BLOCKS (20,0,0)", output);
        }

        [Fact]
        public void QuitUnloadsAndEndsTheSession()
        {
            // The OFFSET after QUIT is never read.
            string output = Host(Drawing("plan.txt"), NetLoad, "QUIT", Offset("5,0"));

            Assert.DoesNotContain("Select object", output);
        }
    }
}
