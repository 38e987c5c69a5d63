using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace GarraToTests
{
    /// <summary>
    /// The console program's jobs, run as its users run them, against the web service stand-in.
    /// </summary>
    [Collection("CCS stand-in")]
    public class ConsoleJobTests
    {
        [Theory]
        [InlineData("getcontentpackage")]
        [InlineData("getcontentpackagewinpe")]
        public void CapaDrivers_GetContentPackage_IsRefusedByTheLicenceAndLogged(string Method)
        {
            string LogFile = Path.GetTempFileName();
            // The log path is quoted so that a temp path containing spaces stays one argument.
            Tuple<int, string> Result = StandIn.Run("capadrivers " + Method + " --SMBIOS Plain --OperatingSystem W10 --ReleaseVersion 21H2 --UseNewestDriverPackFromGarraTo false --LogFile \"" + LogFile + "\"");

            // A refused capadrivers request still exits with 0, unlike the win10ipu methods, which
            // exit with 30.
            Assert.Equal(0, Result.Item1);
            Assert.Contains("License result : The license is not valid", Result.Item2);
            Assert.Contains("RalbenorDriverAPI | GetContentPackage : Response: The license is not valid", File.ReadAllText(LogFile));
        }

        [Fact]
        public void CapaDrivers_Help_WrapsTheExitCodes()
        {
            Tuple<int, string> Result = StandIn.Run("capadrivers help");

            Assert.Equal(0, Result.Item1);
            // The description of exit code 24 wraps onto a second line indented by five spaces.
            Assert.Contains("24 : --UseNewestDriverPackFromGarraTo is False and an older version of the" + Environment.NewLine + "     driverpack was found", Result.Item2);

            // A token longer than the width right after a hyphen is hard broken, not wrapped forever.
            Task<string> Wrapped = Task.Run(() => GarraTo.Services.Console.Program.WordWrap("a-" + new string('x', 10), 5));
            // Running WordWrap in a task with a five-second wait makes a looping wrap fail the
            // test instead of hanging the run.
            Assert.True(Wrapped.Wait(5000));
            // Trace at width 5: "a-" ends the first line, then the ten x's are cut into two pieces
            // of five, and each line ends with a newline.
            Assert.Equal("a-|xxxxx|xxxxx|", Wrapped.Result.Replace(Environment.NewLine, "|"));
        }

        [Theory]
        [InlineData("win10ipu getcontentpackage --OperatingSystem W10 --Edition Pro --ReleaseID 21H2 --SystemLanguage en-US")]
        [InlineData("capawinupgrade registercontentpackage --OperatingSystem W10 --ReleaseID 21H2 --SystemLanguage en-US")]
        [InlineData("win10ipu clearstat")]
        public void Win10IPU_Methods_EndWithNoLicence(string Arguments)
        {
            Tuple<int, string> Result = StandIn.Run(Arguments);

            // All three methods, including the one run under the capawinupgrade command name,
            // expect exit code 30.
            Assert.Equal(30, Result.Item1);
            Assert.Contains("The license is not valid", Result.Item2);
        }

        [Fact]
        public void Win10IPU_MissingArgument_GivesExit10AndNamesIt()
        {
            Tuple<int, string> Result = StandIn.Run("win10ipu registercontentpackage --OperatingSystem W10 --SystemLanguage en-US");

            Assert.Equal(10, Result.Item1);
            // The expected text includes the closing parenthesis exactly as the program prints it.
            Assert.Contains("Argument 'ReleaseID') has an empty value", Result.Item2);
        }

        [Fact]
        public void Win10IPU_Help_ListsNoLicenceCode()
        {
            Tuple<int, string> Result = StandIn.Run("win10ipu help");

            Assert.Equal(0, Result.Item1);
            Assert.Contains("30 : No license could be found for RalbenorWinUpgrade", Result.Item2);
        }

        [Fact]
        public void Windows11_HardwareReadiness_PrintsEachDetail()
        {
            Tuple<int, string> Result = StandIn.Run("windows11 hardwarereadiness");

            Assert.Equal(0, Result.Item1);
            // The processor figures come from the WMI data the test run supplies, and "Readyness"
            // is spelled as the program prints it.
            Assert.Contains("Readyness: Processor" + Environment.NewLine + "Ready: True" + Environment.NewLine + "Readyness result: 64-bit, 4 cores at 2400 MHz", Result.Item2);
            // Splitting on the header gives one more part than there are headers, so 5 means one
            // block for each of the five hardware checks.
            Assert.Equal(5, Result.Item2.Split(new[] { "Readyness: " }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void License_TellsTheProductsResult()
        {
            Tuple<int, string> Denied = StandIn.Run("license RalbenorWinUpgrade");
            Tuple<int, string> Unknown = StandIn.Run("license nothing");

            Assert.Equal(30, Denied.Item1);
            Assert.Contains("License Denied", Denied.Item2);
            // An unrecognised license method is reported in the output but still exits with 0.
            Assert.Equal(0, Unknown.Item1);
            Assert.Contains("Error: Method 'nothing' not recognized", Unknown.Item2);
        }

        [Fact]
        public void UnknownCommand_ShowsTheGeneralHelp()
        {
            Tuple<int, string> Result = StandIn.Run("nothing here");

            Assert.Equal(0, Result.Item1);
            Assert.Contains("Error: Command 'nothing' not recognized", Result.Item2);
        }
    }
}
