/*
 * Holds the one web service client shared by the service classes, with its address, timeout and
 * network credentials set once at construction.
 */
using System.Net;
using System.Security;

namespace GarraTo.Services
{
    internal class WebServiceHelper
    {
        private static WebServiceHelper _instance = null;                               // Singleton instance of WebService.Helper

        public GarraTo.Services.ServicesAPI.CCS _Webservice;                        // Webservice
        private string _WebserviceURL;                                                  // Webservice


        /// <summary>
        /// The constructor registers itself as the shared instance, so a direct new replaces the
        /// one GetInstance returns.
        /// </summary>
        public WebServiceHelper()
        {
            // Set Instance which points to predefault values
            _instance = this;

            // The setting GARRATO_WEBSERVICE_URL, when set, points the client at another address.
            _WebserviceURL = System.Environment.GetEnvironmentVariable("GARRATO_WEBSERVICE_URL") ?? "https://ci.vendor.example/CustomWebservice/CCS.asmx";

            _Webservice = new ServicesAPI.CCS();
            _Webservice.Url = _WebserviceURL;
            // Timeout is in milliseconds: 90000 allows 90 seconds per call.
            _Webservice.Timeout = 90000;

            SecureString ss = new SecureString();
            foreach (char c in "<service-password>")
                ss.AppendChar(c);
            NetworkCredential credential = new NetworkCredential(@"<service-user>", ss, "<domain>");
            _Webservice.Credentials = credential;
        }

        public static WebServiceHelper GetInstance()
        {
            // Builds the client on first use; later calls return the same object.
            if (_instance == null)
            {
                _instance = new WebServiceHelper();
            }
            return _instance;
        }
    }
}
