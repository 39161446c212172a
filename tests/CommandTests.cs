using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace RhinoTdynWindTunnel.Tests
{
    public class DownloadTests : HostTest
    {
        [Fact]
        public void TypedNameRunsTheCommand_AndCancelAtTheDownloadOpensNothing()
        {
            OfferBrowser();
            // The stub dialog treats the typed "Cancel" as its Cancel button, so the command
            // declines the download yet still reports Success.
            string output = Run("millimeters", "en_US.UTF-8", "TdynWindTunnel", "Cancel");
            Assert.Contains("TdynWindTunnel: Wind Tunnel is not installed", output);
            Assert.Contains("Result: Success", output);
            Assert.DoesNotContain("browser opens", output);
        }

        [Theory]
        [InlineData("es_ES.UTF-8", "wt_es_download", "Wind Tunnel no está instalado... ¿Desea descargarlo para instalar?")]
        [InlineData("en_US.UTF-8", "wt_download", "Wind Tunnel is not installed... Do you want to download it to install it?")]
        public void OkOpensTheDownloadPage_AndAsksInRhinosLanguage(string lang, string page, string question)
        {
            OfferBrowser();
            string output = Run("millimeters", lang, "TdynWindTunnel", "OK");
            Assert.Contains(question, output);
            Assert.Contains("Result: Success", output);
            // The page name must be the last path segment before the line break, so the other
            // language's page cannot match.
            Assert.Matches("browser opens .*/" + page + "\n", output);
        }
    }

    public class RegistryTests : HostTest
    {
        // Only the folder of the version that must be found holds wt.exe.
        private void AssertTheRegisteredSimulatorRuns()
        {
            // Only the typed path is needed: the model is in meters, so no units question comes
            // before the save dialog.
            string output = Run("meters", "en_US.UTF-8", "TdynWindTunnel", Path.Combine(Temp, "model.igs"));
            Assert.Contains("wt -import {", output);
            Assert.Contains("Result: Success", output);
        }

        [Fact]
        public void NewestRegisteredVersionIsStarted()
        {
            // Only 10.25 gets a folder with wt.exe. Plain string order would rank "2.1-beta3"
            // above it, so the run passes only if 10.25 is started over all three.
            foreach (string version in new[] { "1.22", "10.25b", "2.1-beta3" })
            {
                Register("WindTunnel", version, false);
            }
            Register("WindTunnel", "10.25");
            AssertTheRegisteredSimulatorRuns();
        }

        [Fact]
        public void NewerVersionOfASiblingProductIsNotTaken()
        {
            // The sibling product's name begins with "WindTunnel" and has the higher version, but
            // its folder lacks wt.exe, so taking it would fail.
            Register("WindTunnelCFD", "11.0", false);
            Register("WindTunnel", "1.0");
            AssertTheRegisteredSimulatorRuns();
        }
    }

    public class UnitsAndExportTests : HostTest
    {
        [Fact]
        public void MillimetreModelIsConvertedToMetresBeforeExport()
        {
            Register("WindTunnel", "1.0");
            string file = Path.Combine(Temp, "model.igs");
            // The lines answer in turn: the command name, OK to converting the units, then the
            // save path.
            string output = Run("millimeters", "en_US.UTF-8", "TdynWindTunnel", "OK", file);
            Assert.Contains("The geometry's current units are millimeters and Wind Tunnel requires meters", output);
            Assert.Contains("The geometry has been converted to the meters units required by Wind Tunnel...", output);
            // Scaling by 0.001 / 1.0 = 0.001 turns 1,2,3 into 0.001,0.002,0.003 and 6000 into 6.
            Assert.Equal(new[] { "units meters", "0.001,0.002,0.003", "-0.004,0.0055,6" }, File.ReadAllLines(file));
        }

        [Fact]
        public void CancelAtTheUnitsQuestionKeepsTheModelAndExportsNothing()
        {
            Register("WindTunnel", "1.0");
            // The command is run twice and each units question gets Cancel.
            string output = Run("millimeters", "en_US.UTF-8", "TdynWindTunnel", "Cancel", "TdynWindTunnel", "Cancel");
            // Asked again in millimetres: the first Cancel left the model as it was.
            Assert.Equal(2, Regex.Matches(output, "current units are millimeters").Count);
            // The cancel message must be followed directly by the host's Result line on the next
            // line.
            Assert.Equal(2, Regex.Matches(output, "Command TdynWindTunnel canceled by the user.\nResult: Cancel").Count);
            Assert.DoesNotContain("Exporting", output);
        }

        /// <summary>
        /// An empty path cancels the stub's save dialog. A path in a missing folder makes
        /// WriteAllLines throw DirectoryNotFoundException, an IOException, so WriteFile returns
        /// false. Both cases must end before the simulator is called.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("/no/such/folder/model.igs")]
        public void NoFileWrittenCancelsTheCommand(string file)
        {
            Register("WindTunnel", "1.0");
            string output = Run("meters", "en_US.UTF-8", "TdynWindTunnel", file);
            Assert.Contains("Command TdynWindTunnel canceled by the user.\nResult: Cancel", output);
            Assert.DoesNotContain("Calling Wind Tunnel", output);
        }
    }

    public class LaunchTests : HostTest
    {
        [Fact]
        public void MetreModelIsExportedUnasked_AndTheSimulatorImportsItBeforeSuccess()
        {
            Register("WindTunnel", "1.0");
            // The space in the path checks that the braces keep it one argument for wt.exe.
            string file = Path.Combine(Temp, "wind model.igs");
            string output = Run("meters", "en_US.UTF-8", "TdynWindTunnel", file);
            Assert.DoesNotContain("current units", output);
            // The whole block must appear in this order, so the simulator's import lines come
            // before "has been called" and before the Result.
            Assert.Contains("Calling Wind Tunnel ....\nwt -import {" + file + "}\nwt imports: units meters\nwt imports: 1,2,3\n" +
                "wt imports: -4,5.5,6000\nWind Tunnel has been called ....\nResult: Success", output);
        }
    }
}
