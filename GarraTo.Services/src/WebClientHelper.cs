using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace GarraTo.Services
{
    internal class WebClientHelper
    {
        WebClient webclient;
        // Tls1.2 is the min for dotnet4.6 otherwise TLS.12. is allowed for dotnet 4.5

        public WebClientHelper()
        {
            // Every instance reassigns the process-wide settings below.
            webclient = new WebClient();
            // This is assigned rather than OR-ed, so after the first construction only TLS 1.2 is
            // enabled for every connection in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // The callback is process-wide and accepts a certificate only when there are no policy
            // errors.
            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
        }

        /// <summary>
        /// Validates the server certificate.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="chain">The chain.</param>
        /// <param name="sslPolicyErrors">The SSL policy errors.</param>
        /// <returns></returns>
        private static bool ValidateServerCertificate(
               object sender,
               X509Certificate certificate,
               X509Chain chain,
               SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public void DownloadFile(string URL, string LocalPath)
        {
            // WebClient.DownloadFile overwrites an existing file at LocalPath.
            webclient.DownloadFile(URL, LocalPath);
        }

        public string DownloadString(string URL)
        {
            return webclient.DownloadString(URL);
        }
    }
}
