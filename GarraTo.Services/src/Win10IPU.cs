/*
 * Requests a Windows 10 upgrade content package for this machine, registers a package, or clears
 * registrations, all through the same steps. Each method checks the RalbenorWinUpgrade licence
 * through the shared License singleton, reads the installation ID from the registry, calls one web
 * service method and logs the response to the console. No state is kept between calls apart from
 * the shared licence cache and client.
 */
using System;
using GarraTo.Services.ServicesAPI; // Webservice

namespace GarraTo.Services
{
    /// <summary>
    /// Win10 upgrade package calls gated on the RalbenorWinUpgrade licence. Each method returns
    /// ExitCode 30 when the licence is not granted, and throws when the licence data cannot be
    /// fetched.
    /// </summary>
    public class Win10IPU
    {
        /// <summary>
        /// Shared through WebServiceHelper.GetInstance with the other service classes.
        /// </summary>
        private static WebServiceHelper WebAPI = null;

        /// <summary>
        /// Static and reassigned on each construction, but it always points at the one License
        /// instance, so the first token used in the process decides the licence lookup.
        /// </summary>
        public static License license;

        private static readonly RalbenorOneProduct _ServiceID = RalbenorOneProduct.RalbenorWinUpgrade;

        public Win10IPU(string Token)
        {
            license = License.GetInstance(Token);
            WebAPI = WebServiceHelper.GetInstance();
        }

        public string GetContentPackage(string OperatingSystem, string Edition, string OperatingSystemBuild, string ReleaseID, string SystemLanguage, string ExecutingAssemblyVersion, bool CloudLink, out int ExitCode)
        {
            string OutString = "";
            ExitCode = 0;

            string Method = "Win10IPUAPI | GetContentPackage";
            try
            {
                // Any result other than AccessGranted, including Denied when the customer has no
                // contract for this product, leads to ExitCode 30 without calling the service.
                LicenseResults LR = license.CheckLicenseForServiceEnum(_ServiceID); // Check if the customer is valid
                if (LR == LicenseResults.AccessGranted)
                {
                    string InstallationID = License.InstallationID_Get();
                    // The hardware UUID comes from a WMI query. If that query fails, the exception
                    // is caught below, logged and rethrown.
                    Guid UUID = License.GetUUID();

                    WriteLogFile(Method, "Preparing and executing RalbenorOne API request");
                    OutString = WebAPI._Webservice.RalbenorServicesGetContentPackageWin10IPUV20("<access-key>", InstallationID, UUID, OperatingSystem, Edition, OperatingSystemBuild, ReleaseID, SystemLanguage, ExecutingAssemblyVersion, CloudLink);
                    WriteLogFile(Method, "API Response: " + OutString);
                }
                else
                {
                    // The caller gets a message here rather than an exception, so ExitCode is the
                    // way to tell this case apart from a real response.
                    ExitCode = 30;
                    OutString = "The license is not valid";
                    WriteLogFile(Method, "License result : " + OutString);
                }
            }
            catch (Exception Ex)
            {
                WriteLogFile(Method, "Exception: " + Ex.Message);
                throw new System.Exception(Ex.Message);
            }

            // Logged on both the success path and the ExitCode 30 path.
            WriteLogFile(Method, "Response: " + OutString);
            return OutString;
        }

        public string RegisterContentPackage(string OperatingSystem, string ReleaseID, string SystemLanguage, string ExecutingAssemblyVersion, out int ExitCode)
        {
            string OutString = "";
            ExitCode = 0;

            string Method = "Win10IPUAPI | RegisterContentPackage";
            try
            {
                LicenseResults LR = license.CheckLicenseForServiceEnum(_ServiceID); // Check if the customer is valid
                if (LR == LicenseResults.AccessGranted)
                {
                    // Same licence gate and installation ID lookup as GetContentPackage, but no
                    // hardware UUID is sent.
                    string InstallationID = License.InstallationID_Get();
                    WriteLogFile(Method, "Preparing and executing RalbenorOne API request");
                    OutString = WebAPI._Webservice.RalbenorServicesRegisterContentPackageWin10IPUV10("<access-key>", InstallationID, OperatingSystem, ReleaseID, SystemLanguage, ExecutingAssemblyVersion);
                    WriteLogFile(Method, "API Response: " + OutString);
                }
                else
                {
                    ExitCode = 30;
                    OutString = "The license is not valid";
                    WriteLogFile(Method, "License result : " + OutString);
                }
            }
            catch (Exception Ex)
            {
                WriteLogFile(Method, "Exception: " + Ex.Message);
                throw new System.Exception(Ex.Message);
            }

            WriteLogFile(Method, "Response: " + OutString);
            return OutString;
        }


        public string DeleteStatistics(out int ExitCode)
        {
            string OutString = "";
            ExitCode = 0;

            string Method = "Win10IPUAPI | DeleteStatistics";
            try
            {
                LicenseResults LR = license.CheckLicenseForServiceEnum(_ServiceID); // Check if the customer is valid
                if (LR == LicenseResults.AccessGranted)
                {
                    string InstallationID = License.InstallationID_Get();
                    WriteLogFile(Method, "Preparing and executing RalbenorOne API request");
                    // Only the installation ID identifies the machine here; no OS or language
                    // details are passed.
                    OutString = WebAPI._Webservice.RalbenorServicesClearAllRegistrationsWin10IPUV10("<access-key>", InstallationID);
                    WriteLogFile(Method, "API Response: " + OutString);
                }
                else
                {
                    ExitCode = 30;
                    OutString = "The license is not valid";
                    WriteLogFile(Method, "License result : " + OutString);
                }
            }
            catch (Exception Ex)
            {
                WriteLogFile(Method, "Exception: " + Ex.Message);
                throw new System.Exception(Ex.Message);
            }

            WriteLogFile(Method, "Response: " + OutString);
            return OutString;
        }


        private void WriteLogFile(string Method, string Text)
        {
            try
            {
                // Writes to the console only, never to a file, and any console exception is
                // swallowed.
                Console.WriteLine(Text);
            }
            catch
            { }
        }
    }
}
