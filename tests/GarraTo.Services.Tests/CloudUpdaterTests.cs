using System;
using System.IO;
using GarraTo.Services;
using Xunit;

namespace GarraToTests
{
    /// <summary>
    /// CloudUpdater as a caller of the library uses it, against the web service stand-in.
    /// </summary>
    [Collection("CCS stand-in")]
    public class CloudUpdaterTests
    {
        private readonly StandIn _StandIn;

        public CloudUpdaterTests(StandIn StandIn)
        {
            _StandIn = StandIn;
        }

        private string Mail(string InstallationID)
        {
            string[] Mails = Directory.Exists(Path.Combine(_StandIn.DataFolder, "mail")) ? Directory.GetFiles(Path.Combine(_StandIn.DataFolder, "mail"), "*_" + InstallationID + ".txt") : new string[0];
            return Mails.Length == 1 ? File.ReadAllText(Mails[0]) : null;
        }

        [Fact]
        public void SubmitChanges_SendsEntriesGroupedByProduct_WithRecipientsAndLog()
        {
            CloudUpdater Updater = new CloudUpdater("");
            CloudUpdater.CentralLog("Synchronised driver packs");
            Updater.Register_Change("Pack P01_7 added", RalbenorOneProduct.RalbenorDrivers);
            Updater.Register_Change("Package 21H2 added", RalbenorOneProduct.RalbenorWinUpgrade);
            Updater.Register_Change("Pack P02_3 added", RalbenorOneProduct.RalbenorDrivers);
            Updater.Register_Warning("Pack P03_1 failed", RalbenorOneProduct.RalbenorDrivers);

            // Recipients are given semicolon-separated. The expected "To:" line joins them with ";
            // ", which shows they arrive as separate MailRecieve entries.
            Updater.RalbenorServices_CloudLink_Submit_Changes("SUBMIT", "it@example.com;ops@example.com");

            string Sent = Mail("SUBMIT");
            Assert.Contains("To: it@example.com; ops@example.com", Sent);
            // P02_3 was registered after the WinUpgrade entry, yet it appears beside P01_7, so
            // entries are grouped by product.
            Assert.Contains("Changes:" + Environment.NewLine + "  RalbenorDrivers" + Environment.NewLine + "    - Pack P01_7 added" + Environment.NewLine + "    - Pack P02_3 added" + Environment.NewLine + "  RalbenorWinUpgrade" + Environment.NewLine + "    - Package 21H2 added", Sent);
            Assert.Contains("Warnings:" + Environment.NewLine + "  RalbenorDrivers" + Environment.NewLine + "    - Pack P03_1 failed", Sent);
            Assert.Contains("Attached log:", Sent);
            Assert.Contains("Synchronised driver packs", Sent);
        }

        [Fact]
        public void SubmitChanges_AttachesTheLogOnlyWithWarnings_AndNeedsAChange()
        {
            CloudUpdater.CentralLog("A line");
            CloudUpdater ChangesOnly = new CloudUpdater("");
            // This overload takes the product as a string rather than as the enum.
            ChangesOnly.Register_Change("Pack P01_7 added", "RalbenorDrivers");
            CloudUpdater WarningsOnly = new CloudUpdater("");
            WarningsOnly.Register_Warning("Pack P03_1 failed", "RalbenorDrivers");

            ChangesOnly.RalbenorServices_CloudLink_Submit_Changes("NOWARNING", "it@example.com");
            WarningsOnly.RalbenorServices_CloudLink_Submit_Changes("NOCHANGE", "it@example.com");

            // A submission with changes but no warnings carries no log.
            Assert.DoesNotContain("Attached log:", Mail("NOWARNING"));
            Assert.True(WarningsOnly.ExistChangesOrWarnings());
            // The updater holds a warning, yet no mail is kept, so a submission also needs at
            // least one change.
            Assert.Null(Mail("NOCHANGE"));
        }

        [Fact]
        public void UploadLog_SendsTheCentralLogCompressed()
        {
            CloudUpdater Updater = new CloudUpdater("");
            CloudUpdater.CentralLog("Upload this line");

            Updater.RalbenorServices_CloudLink_Upload_Log("UPLOAD", "1.2.3.4");
            Updater.RalbenorServices_CloudLink_Upload_Log("EMPTYVERSION", "");

            string Log = File.ReadAllText(Path.Combine(_StandIn.DataFolder, "logs", "UPLOAD_1.2.3.4.log"));
            // Each logged line is prefixed with the machine name and a space.
            Assert.Contains(Environment.MachineName + " Upload this line" + Environment.NewLine, Log);
            // The upload adds its own preparing line to the log last, before sending.
            Assert.EndsWith("Preparing log upload to RalbenorOne", Log);
            // With an empty version nothing is uploaded.
            Assert.False(File.Exists(Path.Combine(_StandIn.DataFolder, "logs", "EMPTYVERSION_.log")));
        }

        [Fact]
        public void Syncs_EndAtTheRefusedLicence()
        {
            CloudUpdater Updater = new CloudUpdater("");
            int ExitCode;

            Assert.Equal("No valid license was found for Ralbenor Drivers (License Denied)", Assert.Throws<Exception>(() => Updater.SyncRalbenorDrivers("SYNC", out ExitCode)).Message);
            Assert.Equal("No valid license was found for Win10 IPU (License Denied)", Assert.Throws<Exception>(() => Updater.SyncWin10IPUContentPackages("SYNC")).Message);
            Assert.Equal("No valid license was found for RalbenorInstaller (License Denied)", Assert.Throws<Exception>(() => Updater.GetServiceFiles()).Message);
        }
    }
}
