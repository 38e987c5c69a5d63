/*
 * Works out which products a customer token is licensed for and answers per-product checks; also
 * reads machine identity values from the registry and WMI. One instance, created through
 * GetInstance, fetches the customer's contracts from the web service on the first check and folds
 * them into a static product-to-result table. Once a fetch succeeds, later checks are answered
 * from that table without asking the service again. Results come back as LicenseResults names,
 * with Denied for products that have no contract, and fetch failures are thrown. The static
 * registry readers return an empty string on failure, and GetLicenseResultNice turns results into
 * text for messages.
 */
using System;
using System.Collections;
using System.Management;

using Microsoft.Win32;
using GarraTo.Services.ServicesAPI; // Webservice
using System.Windows.Forms;
using System.Web;

namespace GarraTo.Services
{
    public class License
    {
        /// <summary>
        /// The shared client from WebServiceHelper, the same one the service classes use.
        /// </summary>
        private static WebServiceHelper WebAPI = null;
        /// <summary>
        /// Cached contract data. While it is null, the next check fetches it, so a failed service
        /// call is retried on the following check.
        /// </summary>
        private Rootobject cRalbenorOneCustomerInfo = null;
        private string CustomerToken = "";
        /// <summary>
        /// Read from the registry once, in the constructor, and sent along with the token when
        /// contracts are fetched.
        /// </summary>
        private string InstallationID = "";

        /// <summary>
        /// Singleton slot filled by GetInstance. Once it is set, tokens passed to later calls are
        /// ignored.
        /// </summary>
        private static License _license = null;
        /// <summary>
        /// Static table keyed by boxed RalbenorOneProduct, holding LicenseResults values.
        /// </summary>
        private static Hashtable _Licenses = null;

        public License(string Token)
        {
            // The table is static, so replacing it here means constructing a second License
            // directly would discard results cached by the first.
            _Licenses = new Hashtable();
            WebAPI = WebServiceHelper.GetInstance();

            InstallationID = InstallationID_Get();
            CustomerToken = Token;
        }


        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        public static License GetInstance(string Token)
        {
            // The token only matters on the first call. After that the existing instance is
            // returned, whatever token is passed.
            if (_license == null)
            {
                _license = new License(Token);
            }
            return _license;
        }

        /// <summary>
        /// Checks the license for service enum.
        /// </summary>
        /// <param name="ServiceID">The service ID.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public LicenseResults CheckLicenseForServiceEnum(RalbenorOneProduct ServiceID)
        {
            // Parses the name returned by CheckLicenseForService, such as "AccessGranted" or
            // "Denied", back into the enum. Text that does not parse becomes the message of the
            // thrown exception.
            string ReturnString = CheckLicenseForService(ServiceID);

            if (Enum.TryParse(ReturnString, out LicenseResults LResult)) 
            {
                return LResult;
            }
            else
            {
                throw new Exception(ReturnString);
            }
        }


        /// <summary>
        /// Checks the license for service.
        /// </summary>
        /// <param name="ServiceID">The service ID.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public string CheckLicenseForService(RalbenorOneProduct ServiceID)
        {
            // The outer try rethrows everything as a plain Exception carrying only the message, so
            // callers cannot tell kinds of failure apart by exception type.
            string LicenseResult = "";
            try
            {
                // Get the service license information from RalbenorOne if cRalbenorOneCustomerInfo object are not populated
                if (cRalbenorOneCustomerInfo == null)
                {
                    try 
                    {
                        cRalbenorOneCustomerInfo = WebAPI._Webservice.RalbenorServices_RalbenorOne_License_Information(CustomerToken, InstallationID);

                        // The hosting customer SystemKey was found in RalbenorOne
                        if (cRalbenorOneCustomerInfo != null)
                        {
                            // Each contract adds or updates the entry for its product. A contract
                            // whose product id cannot be cast is logged to the console and
                            // skipped.
                            foreach (Contract con in cRalbenorOneCustomerInfo.contracts)
                            {

                                RalbenorOneProduct? Product = null;

                                try 
                                {
                                    Product = (RalbenorOneProduct) con.productId;
                                }
                                catch 
                                {

                                }

                                if (Product != null) 
                                {

                                    LicenseResults result = LicenseResults.Denied;

                                    // Only update if the license is activated
                                    if (con.status.ToLower() == "activated")
                                    {
                                        result = LicenseResults.AccessGranted;
                                    }
                                    else
                                        result = LicenseResults.Deactivated;

                                    // Merge rule: AccessGranted wins over any other result, and
                                    // among non-granted results the first one seen is kept. For
                                    // example, contracts for one product with statuses
                                    // "deactivated" then "activated" leave AccessGranted, and the
                                    // reverse order also leaves AccessGranted.
                                    if (_Licenses.ContainsKey(Product))
                                    {
                                        LicenseResults Old_res = (LicenseResults)_Licenses[Product];

                                        // Only overwrite results if the new result is AccessGranted (0) and the old one is not
                                        if (result == LicenseResults.AccessGranted)
                                        {
                                            if (Old_res != LicenseResults.AccessGranted)
                                                _Licenses[Product] = result;
                                        }
                                    }
                                    else
                                        _Licenses.Add(Product, result);
                                }
                                else
                                {
                                    // Reached only when the cast above threw.
                                    Console.WriteLine("Unknown product line '" + con.productLine + "' (" + con.productId + ") detected");
                                }
                            }
                        }
                        else
                            throw new System.Exception("An error occured while retrieved license information from RalbenorOne");
                    }
                    catch (Exception Ex)
                    {
                        // A failure inside the fetch is rethrown with its message, and the outer
                        // catch rethrows it again the same way.
                        LicenseResult = "Error: " + Ex.Message;
                        throw new System.Exception(Ex.Message);
                    }
                }



                // The key is a boxed RalbenorOneProduct, since boxing the nullable stores the enum
                // itself, so the lookup by ServiceID matches. A product with no contract reads as
                // "Denied".
                if (_Licenses.Contains(ServiceID))
                    LicenseResult = _Licenses[ServiceID].ToString();
                else
                    LicenseResult = "Denied";
            }
            catch (Exception Ex)
            {
                LicenseResult = "Error: " + Ex.Message;
                throw new System.Exception(Ex.Message);
            }
            // Reached only with a LicenseResults name or "Denied"; every failure path leaves by
            // throwing.
            return LicenseResult;
        }

        /// <summary>
        /// Gets the RalbenorInstaller installation ID.
        /// </summary>
        /// <returns></returns>
        public static string InstallationID_Get()
        {
            // The preset value, the text form of Guid.Empty, is returned when the key is missing.
            // In that case OpenSubKey gives null, GetValue throws, and the empty catch keeps the
            // preset. A missing value inside an existing key gives the same text through the
            // GetValue default.
            string ReturnString;
            Guid EmptyUID = Guid.Empty;
            ReturnString = EmptyUID.ToString();
            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GarraTo\RalbenorInstaller\CiBaseAgent\Installation", false);
                ReturnString = regKey.GetValue("InstallationID", (Guid.Empty).ToString(), RegistryValueOptions.None).ToString();
            }
            catch 
            {

            }
            return ReturnString;
        }


        /// <summary>
        /// Gets the registry SystemProductName value.
        /// </summary>
        /// <returns></returns>
        public static string SystemProductName_Get()
        {
            // Returns an empty string when the BIOS key or value is absent or the read fails.
            string ReturnString = "";
            try
            { ReturnString = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS", false).GetValue("SystemProductName", "", RegistryValueOptions.None).ToString(); }
            catch
            { }
            return ReturnString;
        }


        /// <summary>
        /// Gets the registry SystemSKU value.
        /// </summary>
        /// <returns></returns>
        public static string SystemSKU_Get()
        {
            // Same fallback as SystemProductName_Get: empty string on any failure.
            string ReturnString = "";
            try
            { ReturnString = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS", false).GetValue("SystemSKU", "", RegistryValueOptions.None).ToString(); }
            catch
            { }
            return ReturnString;
        }


        /// <summary>
        /// Gets the registry BaseBoardProduct value.
        /// </summary>
        /// <returns></returns>
        public static string BaseBoardProduct_Get()
        {
            // Same fallback as SystemProductName_Get: empty string on any failure.
            string ReturnString = "";
            try
            { ReturnString = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS", false).GetValue("BaseBoardProduct", "", RegistryValueOptions.None).ToString(); }
            catch
            { }
            return ReturnString;
        }


        /// <summary>
        /// Gets the registry WindowsProductName value.
        /// </summary>
        /// <returns></returns>
        public static string WindowsProductName_Get()
        {
            string ReturnString = "";
            try
            { 
                // An empty string comes back when the CurrentVersion key or ProductName value
                // cannot be read.
                ReturnString = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false).GetValue("ProductName", "", RegistryValueOptions.None).ToString();
            }
            catch
            { }
            return ReturnString;
        }


        /// <summary>
        /// Gets the registry WindowsBuildVersion value.
        /// </summary>
        /// <returns></returns>
        public static string WindowsBuildVersion_Get()
        {
            string ReturnString = "";
            try
            {
                // 19043.1415
                ReturnString =           Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false).GetValue("CurrentBuild", "", RegistryValueOptions.None).ToString();
                // UBR is read separately and appended after a dot. If it is missing, only the
                // build number is returned; if this second read throws, the build already assigned
                // is kept.
                string ReturnStringUBR = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false).GetValue("UBR"         , "", RegistryValueOptions.None).ToString();
                if (!string.IsNullOrEmpty(ReturnStringUBR)) 
                {
                    ReturnString = ReturnString + "." + ReturnStringUBR;
                }
            }
            catch
            { }
            return ReturnString;
        }

        /// <summary>
        /// Gets the registry WindowsInstallLanguage value.
        /// </summary>
        /// <returns></returns>
        public static string WindowsInstallLanguage_Get()
        {
            string ReturnString = "";
            try
            {
                ReturnString = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Nls\Language", false).GetValue("InstallLanguage", "", RegistryValueOptions.None).ToString();
                int ReturnString_INT = 0;
                // The raw registry text is what gets returned; the numeric parse and culture
                // lookup do not change it. A culture id the constructor rejects is swallowed by
                // the catch, and the raw text is still returned.
                if (int.TryParse(ReturnString, out ReturnString_INT))
                {
                    System.Globalization.CultureInfo cinfo = new System.Globalization.CultureInfo(ReturnString_INT);
                }
            }
            catch
            { }
            return ReturnString;
        }

        /// <summary>
        /// Gets the UUID (Universally Unique Identifier).:
        /// </summary>
        /// <returns></returns>
        public static Guid GetUUID()
        {
            Guid OutUUID = Guid.Empty;
            try
            {
                // Takes the first row whose UUID parses as a Guid. A failed TryParse resets
                // OutUUID to Guid.Empty, so Guid.Empty is returned when no row parses.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\cimv2", "SELECT * FROM Win32_ComputerSystemProduct");
                foreach (ManagementObject quickInfo in searcher.Get())
                {
                    if (Guid.TryParse(quickInfo.GetPropertyValue("UUID").ToString(), out OutUUID))
                    {
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                // Unlike the registry readers, a WMI failure here is rethrown as a plain Exception
                // with the original message.
                throw new System.Exception(Ex.Message);
            }
            return OutUUID;
        }

        /// <summary>
        /// Gets the license result nice.
        /// </summary>
        /// <param name="Res">The result.</param>
        /// <returns></returns>
        public static string GetLicenseResultNice(LicenseResults Res)
        {
            // Supplies the readable text used in exception and log messages; values outside the
            // listed cases map to the default text.
            switch (Res)
            {
                case LicenseResults.AccessError:
                    return "Error in retrievint license";
                case LicenseResults.AccessGranted:
                    return "Access Granted";
                case LicenseResults.Deactivated:
                    return "License Deactivated";
                case LicenseResults.Denied:
                    return "License Denied";
                case LicenseResults.Expired:
                    return "License Expired";
                default:
                    return "Uknown License Result";
            }
        }

    }

}
