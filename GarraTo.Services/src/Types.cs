using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using GarraTo.Services.ServicesAPI; // Webservice

namespace GarraTo.Services
{
    /// <summary>
    /// The RalbenorOne products a licence contract can name; a contract's productId is cast to it.
    /// </summary>
    public enum RalbenorOneProduct
    {
        RalbenorDrivers,
        RalbenorWinUpgrade,
        RalbenorInstaller
    }

    public enum LicenseResults
    {
        AccessGranted = 0,
        AccessError,
        Deactivated,
        Denied,
        Expired
    }

    public class CloudLink_SyncDrivers_API
    {
        public CDriverStatistic[] DriverModelList;
        public List<string> DriverPackID;
    }

    public class CloudLink_SyncWin10IPU_API
    {
        public CWIN10IPUStatistic[] cWIN10IPUStatistic;
        public List<string> CPPackID;
    }

    public class RalbenorOneServicesResult
    {
        public class Rootobject
        {
        }
    }

    public static class ZipExtensions
    {
        /// <summary>
        /// The text as UTF-8, compressed with GZip and returned as base64.
        /// </summary>
        public static string CompressToBase64(this string Text)
        {
            using (MemoryStream Output = new MemoryStream())
            {
                using (GZipStream Zip = new GZipStream(Output, CompressionMode.Compress))
                {
                    byte[] Bytes = Encoding.UTF8.GetBytes(Text);
                    Zip.Write(Bytes, 0, Bytes.Length);
                }
                return System.Convert.ToBase64String(Output.ToArray());
            }
        }
    }
}
