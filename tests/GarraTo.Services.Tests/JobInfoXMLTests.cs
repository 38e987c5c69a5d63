/*
 * Checks JobInfoXML's driver-pack lookups against five jobs written over the JobInfo.xml in the
 * test binary folder: three P01 versions of 21H2, one P01 version of 20H2 and one P02. xUnit
 * builds a new instance for every test, so the file is rewritten before each test and restored
 * after it.
 */
using System;
using System.IO;
using GarraTo.Services;
using Xunit;

namespace GarraToTests
{
    /// <summary>
    /// The rules of the on-premise driver-pack check, on a JobInfo.xml beside the program.
    /// </summary>
    public class JobInfoXMLTests : IDisposable
    {
        private static readonly string XmlFile = Path.Combine(StandIn.Bin, "JobInfo.xml");
        /// <summary>
        /// Read during field initialisation, before the constructor overwrites the file, so Dispose
        /// can put the shipped contents back.
        /// </summary>
        private readonly string _Shipped = File.ReadAllText(XmlFile);
        private readonly JobInfoXML _Jobs;

        public JobInfoXMLTests()
        {
            File.WriteAllText(XmlFile, "<Jobs>" +
                "<Job PackageID=\"P01\" UniqueVersion=\"7\" ReleaseVersion=\"21H2\" />" +
                "<Job PackageID=\"P01\" UniqueVersion=\"3\" ReleaseVersion=\"21H2\" />" +
                "<Job PackageID=\"P01\" UniqueVersion=\"5\" ReleaseVersion=\"21H2\" />" +
                "<Job PackageID=\"P01\" UniqueVersion=\"6\" ReleaseVersion=\"20H2\" />" +
                "<Job PackageID=\"P02\" UniqueVersion=\"8\" ReleaseVersion=\"21H2\" />" +
                "</Jobs>");
            // Created only after the write, so it sees the five test jobs and not the shipped
            // ones.
            _Jobs = new JobInfoXML("", false);
        }

        public void Dispose()
        {
            File.WriteAllText(XmlFile, _Shipped);
        }

        [Fact]
        public void ExistPackage_NeedsTheExactVersion()
        {
            Assert.True(_Jobs.ExistPackage("P01", "7"));
            Assert.False(_Jobs.ExistPackage("P01", "8"));
        }

        [Fact]
        public void FindDriverpackInOlder_TakesTheNewestOlderOfTheSameRelease()
        {
            // The older 21H2 versions of P01 are 3 and 5, so 5 is taken, and version 6 is skipped
            // because it is 20H2. For version 3 no older 21H2 version exists, so the result is
            // empty.
            Assert.Equal("P01_5", _Jobs.FindDriverpackInOlder("P01", "7", false, "21H2"));
            Assert.Equal("", _Jobs.FindDriverpackInOlder("P01", "3", false, "21H2"));
        }

        [Fact]
        public void FindDriverpackInOlder_TakesAnotherReleaseOnlyWhenForced()
        {
            Assert.Equal("", _Jobs.FindDriverpackInOlder("P02", "9", false, "22H2"));
            Assert.Equal("P02_8", _Jobs.FindDriverpackInOlder("P02", "9", true, "22H2"));
            // Forcing drops the release filter, so version 6 of 20H2 beats 5 as the newest version
            // below 7.
            Assert.Equal("P01_6", _Jobs.FindDriverpackInOlder("P01", "7", true, "21H2"));
        }
    }
}
