/*
 * Reads processor, memory, system-disk and TPM data through WMI and the Secure Boot state from the
 * registry, then compares each with a fixed minimum. Validate is the single entry point. It
 * records one detail per check, in the order Processor, Memory, Storage, TPM, SecureBoot, through
 * Add, which composes the reason text. It then writes every detail's Ready flag into an HKLM key
 * before returning. Query runs a WMI SELECT of every object of one class in one scope. A WMI
 * object or property that is absent becomes 0 or an empty version, so that check reads not ready
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.Win32;

namespace GarraTo.Services.Windows11
{
    /// <summary>
    /// The outcome of one check. Name is also the registry value name that Validate writes, and
    /// ReadyReason holds the text built by Add.
    /// </summary>
    public class HardwareReadyDetail
    {
        public string Name;
        public bool Ready;
        public string ReadyReason;

        public HardwareReadyDetail(string Name, bool Ready, string ReadyReason)
        {
            this.Name = Name;
            this.Ready = Ready;
            this.ReadyReason = ReadyReason;
        }
    }

    /// <summary>
    /// Checks this machine against the minimum hardware of Windows 11: processor, memory, system
    /// disk, TPM and UEFI Secure Boot, one detail each.
    /// </summary>
    public class HardwareReadiness
    {
        /// <summary>
        /// Binary gigabyte (2^30 bytes), so "4 GB" means 4,294,967,296 bytes. Memory reported as
        /// 4,000,000,000 bytes therefore fails.
        /// </summary>
        private const long GB = 1024L * 1024 * 1024;

        /// <summary>
        /// Filled by Add in check order. Validate writes the registry values in this same order.
        /// </summary>
        public List<HardwareReadyDetail> _Readiness = new List<HardwareReadyDetail>();

        /// <summary>
        /// Validates the machine and records each result under the HKLM key RegistryPath
        /// (value: the detail's name, data: True or False).
        /// </summary>
        public static HardwareReadiness Validate(string RegistryPath)
        {
            HardwareReadiness Readiness = new HardwareReadiness();

            ManagementObject Cpu = Query("root\\cimv2", "Win32_Processor").FirstOrDefault();
            // Only the first Win32_Processor object is read, so Cores counts one processor's
            // cores. A missing property gives Convert.ToInt32(null), which is 0.
            int Width = Cpu == null ? 0 : Convert.ToInt32(Cpu.GetPropertyValue("AddressWidth"));
            int Cores = Cpu == null ? 0 : Convert.ToInt32(Cpu.GetPropertyValue("NumberOfCores"));
            int Speed = Cpu == null ? 0 : Convert.ToInt32(Cpu.GetPropertyValue("MaxClockSpeed"));
            // Example: 64-bit, 4 cores at 2400 MHz is ready, while 64-bit, 2 cores at 999 MHz is
            // not.
            bool CpuReady = Width == 64 && Cores >= 2 && Speed >= 1000;
            Readiness.Add("Processor", CpuReady, "64-bit, 2 cores, 1 GHz", Width + "-bit, " + Cores + " cores at " + Speed + " MHz");

            // Adds Capacity over every memory module. With no modules the sum is 0.
            long Memory = Query("root\\cimv2", "Win32_PhysicalMemory").Sum(m => Convert.ToInt64(m.GetPropertyValue("Capacity")));
            // Integer division truncates the shown size: 4.5 GB shows as "4 GB" and 3.9 GB as "3
            // GB".
            Readiness.Add("Memory", Memory >= 4 * GB, "4 GB", Memory / GB + " GB");

            string SystemDrive = Environment.GetEnvironmentVariable("SystemDrive") ?? "C:";
            // DeviceID is compared case-insensitively with the drive name, for example "C:".
            ManagementObject Disk = Query("root\\cimv2", "Win32_LogicalDisk").FirstOrDefault(d => string.Equals((string)d.GetPropertyValue("DeviceID"), SystemDrive, StringComparison.OrdinalIgnoreCase));
            long DiskSize = Disk == null ? 0 : Convert.ToInt64(Disk.GetPropertyValue("Size"));
            Readiness.Add("Storage", DiskSize >= 64 * GB, "64 GB", SystemDrive + " " + DiskSize / GB + " GB");

            // SpecVersion reads like "2.0, 0, 1.38"; the first part is the TPM version.
            ManagementObject Tpm = Query("root\\CIMV2\\Security\\MicrosoftTpm", "Win32_Tpm").FirstOrDefault();
            string TpmVersion = Tpm == null ? "" : Convert.ToString(Tpm.GetPropertyValue("SpecVersion")).Split(',')[0].Trim();
            double TpmNumber;
            // InvariantCulture makes "2.0" parse with a dot on any locale. An empty version fails
            // the parse, and "1.2" parses but is below 2.0.
            bool TpmReady = double.TryParse(TpmVersion, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out TpmNumber) && TpmNumber >= 2.0;
            // With no TPM the minimum is null, so the reason is just "No TPM found", without the
            // "Below" prefix.
            Readiness.Add("TPM", TpmReady, Tpm == null ? null : "TPM 2.0", Tpm == null ? "No TPM found" : "TPM " + TpmVersion);

            object SecureBoot = null;
            using (RegistryKey Key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SecureBoot\State", false))
                if (Key != null)
                    SecureBoot = Key.GetValue("UEFISecureBootEnabled");
            // Convert.ToInt32(null) is 0, so a missing key or value reads as not enabled.
            bool SecureBootReady = Convert.ToInt32(SecureBoot) == 1;
            Readiness.Add("SecureBoot", SecureBootReady, null, SecureBootReady ? "UEFI Secure Boot is enabled" : "UEFI Secure Boot is not enabled");

            // CreateSubKey opens the key or creates it, which needs write access to HKLM. Each
            // value is stored as the string "True" or "False".
            using (RegistryKey Key = Registry.LocalMachine.CreateSubKey(RegistryPath))
                foreach (HardwareReadyDetail Detail in Readiness._Readiness)
                    Key.SetValue(Detail.Name, Detail.Ready.ToString());

            return Readiness;
        }

        /// <summary>
        /// Adds a detail whose reason is what was found, led by "Below Minimum: " when it is not
        /// ready and a minimum is given.
        /// </summary>
        private void Add(string Name, bool Ready, string Minimum, string Found)
        {
            // Example: Add("Memory", false, "4 GB", "3 GB") gives "Below 4 GB: 3 GB". A ready
            // detail, or one with a null minimum, keeps only the found text.
            _Readiness.Add(new HardwareReadyDetail(Name, Ready, (Ready || Minimum == null ? "" : "Below " + Minimum + ": ") + Found));
        }

        private static IEnumerable<ManagementObject> Query(string Scope, string WmiClass)
        {
            // The class name is placed directly into the WQL text.
            return new ManagementObjectSearcher(Scope, "SELECT * FROM " + WmiClass).Get().Cast<ManagementObject>();
        }
    }
}
