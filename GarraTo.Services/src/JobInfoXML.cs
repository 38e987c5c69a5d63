using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GarraTo.Services
{
    /// <summary>
    /// Reads JobInfo.xml beside the program: the driver packs (jobs) that the on-premise
    /// RalbenorInstaller holds, each with its PackageID, UniqueVersion and ReleaseVersion.
    /// </summary>
    public class JobInfoXML
    {
        private string _LogFile;
        private bool _ConsoleOutput;
        private XElement[] _Jobs;

        public JobInfoXML(string LogFile, bool ConsoleOutput)
        {
            _LogFile = LogFile;
            _ConsoleOutput = ConsoleOutput;
            string XmlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JobInfo.xml");
            _Jobs = XDocument.Load(XmlFile).Root.Elements("Job").ToArray();
            WriteLogFile("JobInfoXML", _Jobs.Length + " jobs read from " + XmlFile);
        }

        /// <summary>
        /// True when the package is listed at exactly this UniqueVersion.
        /// </summary>
        public bool ExistPackage(string PackageID, string UniqueVersion)
        {
            return _Jobs.Any(j => (string)j.Attribute("PackageID") == PackageID && (string)j.Attribute("UniqueVersion") == UniqueVersion);
        }

        /// <summary>
        /// The newest listed version of the package older than UniqueVersion, as
        /// "PackageID_UniqueVersion"; only of ReleaseVersion unless ForceOldDriver. "" when none.
        /// </summary>
        public string FindDriverpackInOlder(string PackageID, string UniqueVersion, bool ForceOldDriver, string ReleaseVersion)
        {
            int Wanted = int.Parse(UniqueVersion);
            int Newest = -1;
            foreach (XElement Job in _Jobs)
            {
                int Version;
                if ((string)Job.Attribute("PackageID") == PackageID && int.TryParse((string)Job.Attribute("UniqueVersion"), out Version) && Version < Wanted && Version > Newest
                    && (ForceOldDriver || string.Equals((string)Job.Attribute("ReleaseVersion"), ReleaseVersion, StringComparison.OrdinalIgnoreCase)))
                    Newest = Version;
            }
            string Result = Newest < 0 ? "" : PackageID + "_" + Newest;
            WriteLogFile("JobInfoXML | FindDriverpackInOlder", "Older driverpack: '" + Result + "'");
            return Result;
        }

        private void WriteLogFile(string Method, string Text)
        {
            try
            {
                if (_ConsoleOutput)
                    Console.WriteLine(Text);
                if (!string.IsNullOrEmpty(_LogFile))
                    File.AppendAllText(_LogFile, DateTime.Now.ToString("HH:mm:ss") + " : True : " + Method + " : " + Text + Environment.NewLine);
            }
            catch
            { }
        }
    }
}
