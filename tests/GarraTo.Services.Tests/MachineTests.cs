/*
 * Runs HardwareReadiness.Validate, and License's build and UUID getters, against a writable
 * registry and against WMI data read from the folder named by GARRATO_WMI_DATA. Validate returns
 * one entry per check, each with Name, Ready and ReadyReason, and writes the Ready values as
 * strings under the key it is given. Each test removes the keys and variables it set in a finally
 * block, because the registry and the environment are shared between tests.
 */
using System;
using System.IO;
using System.Linq;
using GarraTo.Services;
using GarraTo.Services.Windows11;
using Microsoft.Win32;
using Xunit;

namespace GarraToTests
{
    /// <summary>
    /// The machine facts: Windows 11 readiness and License's getters, from the registry and the
    /// WMI stand-in's data.
    /// </summary>
    public class MachineTests
    {
        private const string ReadinessKey = @"SOFTWARE\GarraTo\Tests\Windows11HWReady";

        [Fact]
        public void HardwareReadiness_AWeakerMachineFailsEachMinimum_WithItsReason()
        {
            string Weak = Path.Combine(Path.GetTempPath(), "wmi-" + Guid.NewGuid());
            Directory.CreateDirectory(Weak);
            // Each file holds one WMI class as Name=Value lines, and a blank line starts the next
            // instance, so two disks are listed below.
            File.WriteAllText(Path.Combine(Weak, "Win32_Processor.txt"), "AddressWidth=32\nNumberOfCores=1\nMaxClockSpeed=800\n");
            File.WriteAllText(Path.Combine(Weak, "Win32_PhysicalMemory.txt"), "Capacity=2147483648\n");
            // D: is 512 GB and C: is 32 GB; the expected reason names C: at 32 GB, so only C: is
            // measured against the 64 GB minimum.
            File.WriteAllText(Path.Combine(Weak, "Win32_LogicalDisk.txt"), "DeviceID=D:\nSize=549755813888\n\nDeviceID=C:\nSize=34359738368\n");
            File.WriteAllText(Path.Combine(Weak, "Win32_Tpm.txt"), "SpecVersion=1.2, 2, 3\n");
            Environment.SetEnvironmentVariable("GARRATO_WMI_DATA", Weak);
            try
            {
                HardwareReadiness Readiness = HardwareReadiness.Validate(ReadinessKey);

                // Sizes are shown in binary units: 2147483648 bytes is 2 GB and 34359738368 bytes
                // is 32 GB. For the TPM only the first SpecVersion entry, 1.2, is reported. Secure
                // Boot fails here because this test sets no UEFISecureBootEnabled value.
                Assert.Equal(new[] {
                    "Processor False Below 64-bit, 2 cores, 1 GHz: 32-bit, 1 cores at 800 MHz",
                    "Memory False Below 4 GB: 2 GB",
                    "Storage False Below 64 GB: C: 32 GB",
                    "TPM False Below TPM 2.0: TPM 1.2",
                    "SecureBoot False UEFI Secure Boot is not enabled" },
                    Readiness._Readiness.Select(d => d.Name + " " + d.Ready + " " + d.ReadyReason));
                Assert.Equal("False", Registry.LocalMachine.OpenSubKey(ReadinessKey).GetValue("Memory"));

                // Without the Win32_Tpm file, the TPM check reports that no TPM was found instead
                // of naming a version.
                File.Delete(Path.Combine(Weak, "Win32_Tpm.txt"));
                Assert.Equal("No TPM found", HardwareReadiness.Validate(ReadinessKey)._Readiness.Single(d => d.Name == "TPM").ReadyReason);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GARRATO_WMI_DATA", null);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\GarraTo\Tests", false);
            }
        }

        [Fact]
        public void HardwareReadiness_SecureBootIsReadFromTheRegistry()
        {
            const string StateKey = @"SYSTEM\CurrentControlSet\Control\SecureBoot\State";
            Registry.LocalMachine.CreateSubKey(StateKey).SetValue("UEFISecureBootEnabled", 1, RegistryValueKind.DWord);
            try
            {
                HardwareReadiness Readiness = HardwareReadiness.Validate(ReadinessKey);

                // GARRATO_WMI_DATA is not set here, and every check, not only Secure Boot, is
                // expected to pass.
                Assert.All(Readiness._Readiness, d => Assert.True(d.Ready, d.Name));
                Assert.Equal("True", Registry.LocalMachine.OpenSubKey(ReadinessKey).GetValue("SecureBoot"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Control\SecureBoot", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\GarraTo\Tests", false);
            }
        }

        [Fact]
        public void License_MachineFacts_JoinBuildAndUBR_AndReadTheUUID()
        {
            RegistryKey Version = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            Version.SetValue("CurrentBuild", "19043");
            Version.SetValue("UBR", 1415, RegistryValueKind.DWord);
            try
            {
                // CurrentBuild and UBR are joined with a dot; when UBR is missing, the build
                // number is returned alone.
                Assert.Equal("19043.1415", License.WindowsBuildVersion_Get());
                Version.DeleteValue("UBR");
                Assert.Equal("19043", License.WindowsBuildVersion_Get());
            }
            finally
            {
                // The false argument keeps DeleteValue from throwing when UBR is already gone,
                // because the try block removes it on success.
                Version.DeleteValue("CurrentBuild", false);
                Version.DeleteValue("UBR", false);
            }

            Assert.Equal(new Guid("6F1D2B3A-5C4E-4D7F-8A9B-0C1D2E3F4A5B"), License.GetUUID());
        }
    }
}
