/*
 * Collects per-product change and warning messages for one run on this machine, keeps a
 * process-wide buffer of timestamped log lines, and wraps three licence-gated sync calls. Each
 * sync method first asks the shared License singleton about one product. On AccessGranted it calls
 * the web service, or an HTTP endpoint for service files; on any other result it throws. Changes
 * and warnings build up through the Register_ methods and go out in one batch through
 * RalbenorServices_CloudLink_Submit_Changes, which needs at least one change. The buffered log is
 * sent separately through RalbenorServices_CloudLink_Upload_Log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.IO;

using GarraTo.Services.ServicesAPI; // Webservice
using Newtonsoft.Json;

namespace GarraTo.Services
{
    public class CloudUpdater
    {
        /// <summary>
        /// Static, so every CloudUpdater instance and the static CentralLog share one buffer.
        /// Nothing in this class clears it, so it grows for the life of the process and each upload
        /// sends all earlier lines again.
        /// </summary>
        private static List<String> _LogLines = new List<string>();
        
        
        /// <summary>
        /// Checked by WriteLogFile: lines are appended to a file only when this is non-empty,
        /// otherwise logging goes to the console alone.
        /// </summary>
        private string _LogFile = "";
        /// <summary>
        /// Passed to the Win10 upgrade statistics call and appended to the service-files query
        /// string.
        /// </summary>
        private string _Token   = "";

        /// <summary>
        /// The batch object sent by RalbenorServices_CloudLink_Submit_Changes. Its date and
        /// uppercase machine name are fixed at construction, and the submit step fills in
        /// recipients, changes and warnings just before sending.
        /// </summary>
        CloudUpdaterChanges cloudUpdaterChanges;

        /// <summary>
        /// One entry per product name, each holding every message registered for it in call order.
        /// Warnings are kept apart in _Warnings with the same shape.
        /// </summary>
        List<CloudUpdaterContractChange> _Changes;
        List<CloudUpdaterContractChange> _Warnings;


        /// <summary>
        /// Shared with the other service classes through WebServiceHelper.GetInstance, so all of
        /// them use the same web service client and its credentials.
        /// </summary>
        private static WebServiceHelper WebAPI = null;

        /// <summary>
        /// Static and reassigned by each constructor, but License.GetInstance returns the first
        /// instance it built. The token given by the first caller in the process therefore decides
        /// which customer's licences are checked, while _Token still reaches the Win10 and
        /// service-file calls.
        /// </summary>
        public static License license;

        public CloudUpdater(string Token)
        {
            _Token = Token;
            cloudUpdaterChanges = new CloudUpdaterChanges();
            // The date is taken here rather than at submit time, so the batch carries the time the
            // updater was created.
            cloudUpdaterChanges.Date = DateTime.Now;
            cloudUpdaterChanges.ServerName = Environment.MachineName.ToUpper();
            _Changes = new List<CloudUpdaterContractChange>();
            _Warnings = new List<CloudUpdaterContractChange>();
            license = License.GetInstance(Token);
            WebAPI = WebServiceHelper.GetInstance();
        }

        public static void CentralLog(string LogMessage)
        {
            // The console gets the bare message. The buffer gets a line prefixed with a
            // millisecond timestamp and the machine name and ending in a newline, so the upload
            // and submit methods can join lines without adding separators.
            String Output = string.Format("{0} {1} {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Environment.MachineName, LogMessage);
            Console.WriteLine(LogMessage);
            _LogLines.Add(Output + Environment.NewLine);
        }

        public void Register_Change(string ChangeDescription, RalbenorOneProduct Product)
        {
            // The enum overload converts the product to its name, so changes registered by enum
            // and by the same name string land in the same group.
            Register_Change(ChangeDescription, Product.ToString());
        }


        public void Register_Change(string ChangeDescription, string Product)
        {
            // Product names are matched with case-sensitive ordinal equality. For example,
            // registering "A" then "B" for product X, then "C" for Y, leaves two entries: X with
            // ["A", "B"] and Y with ["C"].
            CloudUpdaterContractChange cloudUpdaterContractChange = _Changes.Where(k => k.ContractName == Product).FirstOrDefault();
            if (cloudUpdaterContractChange == null)
            {
                cloudUpdaterContractChange = new CloudUpdaterContractChange();
                cloudUpdaterContractChange.ContractName = Product;
                cloudUpdaterContractChange.ChangeDescription = new string[1];
                cloudUpdaterContractChange.ChangeDescription[0] = ChangeDescription;
                _Changes.Add(cloudUpdaterContractChange);
            }
            else
            {
                // Append
                List<String> newList = cloudUpdaterContractChange.ChangeDescription.ToList();
                newList.Add(ChangeDescription);
                // The array is rebuilt on each append because ChangeDescription is a fixed-size
                // array; registration order is kept.
                cloudUpdaterContractChange.ChangeDescription = newList.ToArray();
            }
        }

        public void Register_Warning(string ChangeDescription, string Product)
        {
            // Same grouping as Register_Change but into _Warnings. A warning never creates or
            // alters an entry in _Changes, and a change never touches _Warnings.
            CloudUpdaterContractChange cloudUpdaterContractChange = _Warnings.Where(k => k.ContractName == Product).FirstOrDefault();
            if (cloudUpdaterContractChange == null)
            {
                cloudUpdaterContractChange = new CloudUpdaterContractChange();
                cloudUpdaterContractChange.ContractName = Product;
                cloudUpdaterContractChange.ChangeDescription = new string[1];
                cloudUpdaterContractChange.ChangeDescription[0] = ChangeDescription;
                _Warnings.Add(cloudUpdaterContractChange);
            }
            else
            {
                // Append
                List<String> newList = cloudUpdaterContractChange.ChangeDescription.ToList();
                newList.Add(ChangeDescription);
                cloudUpdaterContractChange.ChangeDescription = newList.ToArray();
            }
        }

        public void Register_Warning(string ChangeDescription, RalbenorOneProduct Product)
        {
            Register_Warning(ChangeDescription, Product.ToString());
        }


        public bool ExistChangesOrWarnings()
        {
            // True when either list has an entry. Submission also requires a change, so warnings
            // alone make this true without anything being sent.
            return (_Changes.Count > 0 || _Warnings.Count > 0);
        }

        public CloudLink_SyncDrivers_API SyncRalbenorDrivers(string InstallationID, out int ExitCode)
        {
            // ExitCode is set to 0 here and not changed afterwards; failures are reported only by
            // throwing.
            ExitCode = 0;
            CloudLink_SyncDrivers_API OutData = null;

            string Method = "CloudLinkAPI | SyncRalbenorDrivers";
            try
            {
                LicenseResults LR = license.CheckLicenseForServiceEnum(RalbenorOneProduct.RalbenorDrivers); // Check if the customer is valied, and has the license to use RalbenorDrivers
                // AccessError is treated as a failure to fetch licence data. Every other result
                // except AccessGranted, such as Denied or Deactivated, falls to the else branch
                // and throws with the readable text from GetLicenseResultNice.
                if (LR == LicenseResults.AccessError)
                {
                    throw new System.Exception("An error occured while retrieving the license information from RalbenorOne");
                }

                if (LR == LicenseResults.AccessGranted)
                {
                    WriteLogFile(Method, "Preparing and executing RalbenorOne API request");
                    // Both calls use the caller's InstallationID, not the value License reads from
                    // the registry, so the caller chooses which installation is synced.
                    CDriverStatistic[] Drivers = WebAPI._Webservice.RalbenorServices_CloudLink_GetRalbenorDriverHits(InstallationID);
                    string[] ActiveDriverContentPackages = WebAPI._Webservice.RalbenorServices_CloudLink_GetActiveDriver_ContentPackages(InstallationID);
                    // Copying into a List throws if the service returned a null array. That
                    // exception is caught below and rethrown like any other.
                    List<string> ActiveDriverContentPackages_List = new List<string>(ActiveDriverContentPackages);
                    OutData = new CloudLink_SyncDrivers_API();
                    OutData.DriverModelList = Drivers;
                    OutData.DriverPackID = ActiveDriverContentPackages_List;
                }
                else
                {
                    throw new System.Exception("No valid license was found for Ralbenor Drivers (" + License.GetLicenseResultNice(LR) + ")");
                }
            }
            catch (Exception Ex)
            {
                WriteLogFile(Method, "Exception: " + Ex.Message);
                // The message is logged first. The rethrow keeps only the message, so callers see
                // a plain Exception and lose the original type and stack trace.
                throw new System.Exception(Ex.Message);
            }

            return OutData;
        }


        public CloudLink_SyncWin10IPU_API SyncWin10IPUContentPackages(string InstallationID)
        {
            CloudLink_SyncWin10IPU_API OutData = null;

            string Method = "CloudLinkAPI | SyncWin10IPUContentPackages";
            try
            {
                LicenseResults LR = license.CheckLicenseForServiceEnum(RalbenorOneProduct.RalbenorWinUpgrade); // Check if the customer is valid
                if (LR == LicenseResults.AccessError)
                {
                    throw new System.Exception("An error occured while retrieving the license information from RalbenorOne");
                }

                if (LR == LicenseResults.AccessGranted)
                {
                    WriteLogFile(Method, "Preparing and executing RalbenorOne API request");

                    // Unlike the drivers sync, the statistics call here also receives this
                    // instance's token.
                    CWIN10IPUStatistic[] Win10IPU_ContentPackages = WebAPI._Webservice.RalbenorServices_CloudUpdater_GetWin10IPUHitsV10(InstallationID, _Token);
                    string[] ActiveWin10IPU_ContentPackages = WebAPI._Webservice.RalbenorServices_CloudLink_GetActiveWin10IPU_ContentPackages(InstallationID);
                    List<string> ActiveWin10IPU_ContentPackages_List = new List<string>(ActiveWin10IPU_ContentPackages);

                    OutData = new CloudLink_SyncWin10IPU_API();
                    OutData.cWIN10IPUStatistic = Win10IPU_ContentPackages;
                    OutData.CPPackID = ActiveWin10IPU_ContentPackages_List;
                }
                else
                {
                    throw new System.Exception("No valid license was found for Win10 IPU (" + License.GetLicenseResultNice(LR) + ")");
                }
            }
            catch (Exception Ex)
            {
                WriteLogFile(Method, "Exception: " + Ex.Message);
                throw new System.Exception(Ex.Message);
            }

            return OutData;
        }


        public RalbenorOneServicesResult.Rootobject GetServiceFiles()
        {
            RalbenorOneServicesResult.Rootobject OutData = null;

            string Method = "CloudLinkAPI | GetServicesFiles";
            try
            {
                // Service files are gated on the RalbenorInstaller licence, not on Drivers or
                // WinUpgrade.
                LicenseResults LR = license.CheckLicenseForServiceEnum(RalbenorOneProduct.RalbenorInstaller); // Check if the customer is valid
                if (LR == LicenseResults.AccessError)
                {
                    throw new System.Exception("An error occured while retrieving the license information from RalbenorOne");
                }

                if (LR == LicenseResults.AccessGranted)
                {
                    WriteLogFile(Method, "Preparing and executing RalbenorOne API request");

                    // Creating the helper sets TLS 1.2 and the certificate callback on
                    // ServicePointManager, which is process-wide, so it also affects other HTTP
                    // calls made in the same process.
                    WebClientHelper wc = new WebClientHelper();
                    // The token travels as a query-string parameter of a plain GET.
                    string URL = "https://api.vendor.example/capapacks/service?token=" + _Token;
                    string SyncResult = wc.DownloadString(URL);

                    // A null or empty body is treated as an error. Any non-empty body goes to
                    // Json.NET, so malformed JSON throws from DeserializeObject and is reported
                    // through the catch below.
                    if (!string.IsNullOrEmpty(SyncResult))
                    {
                        OutData = (RalbenorOneServicesResult.Rootobject) JsonConvert.DeserializeObject(SyncResult, typeof(RalbenorOneServicesResult.Rootobject));
                    }
                    else
                        throw new System.Exception("No result recieved from api.vendor.example");
                    
                }
                else
                {
                    throw new System.Exception("No valid license was found for RalbenorInstaller (" + License.GetLicenseResultNice(LR) + ")");
                }
            }
            catch (Exception Ex)
            {
                WriteLogFile(Method, "Exception: " + Ex.Message);
                throw new System.Exception(Ex.Message);
            }

            return OutData;
        }

        public void RalbenorServices_CloudLink_Upload_Log(string InstallationID, string Version)
        {
            // Does nothing, and raises no error, unless both identifiers are given and at least
            // one line has been buffered.
            if (!string.IsNullOrEmpty(InstallationID) && !string.IsNullOrEmpty(Version))
            {
                string CompleteLog = "";

                if (_LogLines.Count > 0)
                {
                    foreach (String line in _LogLines)
                        CompleteLog += line;

                    // Buffered lines already end in newlines, so this marker becomes the last line
                    // of the uploaded text, with no newline after it.
                    CompleteLog += "Preparing log upload to RalbenorOne";

                    // The joined log is passed through CompressToBase64 before upload. A web
                    // service failure here is not caught and reaches the caller.
                    WebAPI._Webservice.RalbenorServices_CloudLink_Upload_Log_V2(InstallationID, Version, ZipExtensions.CompressToBase64(CompleteLog));
                }
            }
        }


        public void RalbenorServices_CloudLink_Submit_Changes(string InstallationID, string EmailRecievers)
        {
            // Submission needs recipients, an installation ID and at least one change. With
            // warnings but no changes, nothing is sent.
            if (!string.IsNullOrEmpty(EmailRecievers) && !string.IsNullOrEmpty(InstallationID) && _Changes != null && _Changes.Count > 0)
            {
                // Recipients are separated by semicolons, so "a;b" gives two entries and a
                // trailing semicolon adds an empty one.
                cloudUpdaterChanges.MailRecieve = EmailRecievers.Split(';');
                cloudUpdaterChanges.contractChanges = _Changes.ToArray();
                cloudUpdaterChanges.contractWarnings = _Warnings.ToArray();

                string CompleteLog = "";
                // The buffered log is attached only when there are warnings; otherwise an empty
                // string is sent in its place.
                if (_LogLines.Count > 0 && _Warnings.Count > 0)
                {
                    foreach (String line in _LogLines)
                        CompleteLog += line;
                }

                // Failures from the service are not caught here.
                WebAPI._Webservice.RalbenorServices_CloudLink_Submit_ChangesV20(InstallationID, cloudUpdaterChanges, CompleteLog);
            }
        }

        private void WriteLogFile(string Method, string Text)
        {
            // Console output happens on every call. Any exception, from the console or the file
            // append, is swallowed so logging cannot break the sync methods.
            try
            {
                Console.WriteLine(Text);
                if (!string.IsNullOrEmpty(_LogFile))
                {
                    // Each file line holds the time, the literal True, the method label and the
                    // text, separated by " : ".
                    String WriteString = DateTime.Now.ToString("HH:mm:ss") + " : True : " + Method + " : " + Text;
                    using (StreamWriter Log_Install = File.AppendText(_LogFile))
                    {
                        Log_Install.WriteLine(WriteString);
                        Log_Install.Close();
                    }
                }
            }
            catch
            { }
        }
    }
}
