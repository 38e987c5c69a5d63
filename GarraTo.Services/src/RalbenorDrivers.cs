using System;
using System.IO;
using System.Linq;
using GarraTo.Services.ServicesAPI; // Webservice

namespace GarraTo.Services
{
    /// <summary>
    /// Requests a driver pack for one machine, and only when the token holds an AccessGranted
    /// RalbenorDrivers licence.
    /// </summary>
    public class RalbenorDrivers
    {
        private static WebServiceHelper WebAPI = null;

        /// <summary>
        /// This is the process-wide License from GetInstance, shared with Win10IPU and
        /// CloudUpdater.
        /// </summary>
        public static License license;

        private string _LogFile;
        private static readonly RalbenorOneProduct _ServiceID = RalbenorOneProduct.RalbenorDrivers;

        public RalbenorDrivers(string Token)
        {
            license = License.GetInstance(Token);
            WebAPI = WebServiceHelper.GetInstance();
        }

        public string GetContentPackage(string BaseBoardProduct, string SMBIOS, string SystemSKU, string OperatingSystem, string ReleaseVersion, string LogFile, string Manufacturer, string ExecutingAssemblyVersion, string UseLatestAvailableEvenIfItIsOlderWindowsRelease, string UseNewestDriverPackFromGarraTo, bool CloudLink, out int ExitCode)
        {
            string OutString = "";
            // Logging goes to a file for this call only when LogFile is not empty.
            _LogFile = LogFile;
            ExitCode = 0;

            string Method = "RalbenorDriverAPI | GetContentPackage";
            try
            {
                // This throws if licence data cannot be fetched. Any other non-granted result
                // returns text below with ExitCode 0.
                LicenseResults LR = license.CheckLicenseForServiceEnum(_ServiceID); // Check if the customer is valied, and has the license to use RalbenorDrivers
                if (LR == LicenseResults.AccessGranted)
                {
                    string InstallationID = License.InstallationID_Get();

                    // Both values are overwritten by TryParse, which sets false on failure. An
                    // empty or unparsable string therefore gives false for both, and so it enables
                    // the local package check.
                    bool ForceOldDriver = false;
                    bool UseNewestDriverPackFromRalbenor = true;

                    // make sure the boolean overwrites are readable from the strings passed to the function
                    // by default the bool will be = false
                    if (!bool.TryParse(UseLatestAvailableEvenIfItIsOlderWindowsRelease, out ForceOldDriver))
                        WriteLogFile(Method, "The parameter --ForceOlderDriver could not be parsed as a boolean");
                    // bool.TryParse ignores case, so "True" and "true" both parse.
                    if (!bool.TryParse(UseNewestDriverPackFromGarraTo, out UseNewestDriverPackFromRalbenor))
                        WriteLogFile(Method, "The parameter --UseNewestDriverPackFromGarraTo could not be parsed as a boolean");

                    WriteLogFile(Method, "Preparing and executing RalbenorOne API request");
                    OutString = WebAPI._Webservice.RalbenorServicesGetContentPackageDriverPackv21("<access-key>", InstallationID, SMBIOS, SystemSKU, BaseBoardProduct, OperatingSystem, ReleaseVersion, Manufacturer, ExecutingAssemblyVersion, ForceOldDriver, CloudLink);
                    WriteLogFile(Method, "API Response: " + OutString);

                    if (!UseNewestDriverPackFromRalbenor)
                    {
                        try
                        {
                            WriteLogFile(Method, "The parameter UseNewestDriverPackFromGarraTo is false. Checking if the package is ready for deployment in RalbenorInstaller");

                            // The check only runs for an exact "PackageID_UniqueVersion" reply.
                            // For example, "P01_7" splits into "P01" and "7". A reply with no
                            // underscore or with several keeps the API text and ExitCode 0.
                            string[] OutString_Array = OutString.Split('_'); // Get PackageID and UniqueVersion
                            if (OutString_Array.Length == 2) // If the value returned is an ID
                            {
                                string PackageID = OutString_Array[0];
                                string UniqueVersion = OutString_Array[1];

                                // Check if the package already exist in CI
                                JobInfoXML JobInfoXML = new JobInfoXML("", false); // Logfile is not used for this
                                bool ExistPackage = JobInfoXML.ExistPackage(PackageID, UniqueVersion);
                                if (ExistPackage == true)
                                {
                                    WriteLogFile(Method, "The package was found and are ready for deployment");
                                }
                                else
                                {
                                    WriteLogFile(Method, "The package was not found. Checking if RalbenorInstaller has a older version of the driverpack");
                                    
                                    // It was not possible to use the newest driver - check if a older one can be found
                                    string OlderDriverpack = JobInfoXML.FindDriverpackInOlder(PackageID, UniqueVersion, ForceOldDriver, ReleaseVersion); // Package, version, allow override to different Windows release

                                    if (!String.IsNullOrEmpty(OlderDriverpack))
                                    {
                                        //Overwrite the API return string with the name of the driverpack ? Indicates that the newest driver is not used.
                                        ExitCode = 24;
                                        OutString = OlderDriverpack;
                                        WriteLogFile(Method, "An older version of the driverpack was found in RalbenorInstaller '" + OutString + "'");
                                    }
                                    else 
                                    {
                                        //Did not find an older version of the driverpack either
                                        ExitCode = 23; // Indicates that no driverpack can be found on SMBIOS search in garrato portal, or in CI
                                        // OutString still holds the API's PackageID_UniqueVersion
                                        // here, and only ExitCode 23 marks the miss.
                                        WriteLogFile(Method, "No older version of the driverpack was found in RalbenorInstaller");
                                    }

                                }
                            }
                        }
                        catch (Exception Ex)
                        {
                            WriteLogFile(Method, "Exception: " + Ex.Message);
                            throw new System.Exception(Ex.Message);
                        }
                    }

                }
                else
                {
                    // No exception is thrown and ExitCode stays 0, so callers can tell this case
                    // only by the text.
                    OutString = "The license is not valid or the function License.CheckLicenseForService(string ServiceID) has not been executed.";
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


        /// <summary>
        /// Each line opens and closes the file, and write failures are swallowed so logging never
        /// interrupts a request.
        /// </summary>
        private void WriteLogFile(string Method, string Text)
        {
            try
            {
                Console.WriteLine(Text);
                if (!string.IsNullOrEmpty(_LogFile))
                {
                    String WriteString = DateTime.Now.ToString("HH:mm:ss") + " : True : " + Method + " : " + Text;
                    using (StreamWriter LogDriversOnly = File.AppendText(_LogFile))
                    {
                        LogDriversOnly.WriteLine(WriteString);
                        LogDriversOnly.Close();
                    }
                }
            }
            catch
            { }
        }
    }
}
