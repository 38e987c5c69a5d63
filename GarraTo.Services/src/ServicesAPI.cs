/*
 * Defines a SOAP client proxy built on SoapHttpClientProtocol. Each public method passes its
 * arguments, in declaration order, to Invoke under its operation name. It then casts element 0 of
 * the returned array to its return type, and the void methods ignore the result. The data classes
 * below are turned into request and response XML by the XML serializer, which takes element names
 * from the property names. No Url is set here, so a caller sets the inherited Url before any call.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace GarraTo.Services.ServicesAPI
{
    /// <summary>
    /// Client of the CCS web service, in the form a web reference gives it: SOAP 1.1,
    /// document/literal, one method per operation the services call.
    /// </summary>
    [WebServiceBinding(Name = "CCSSoap", Namespace = CCS.ServiceNamespace)]
    public class CCS : SoapHttpClientProtocol
    {
        /// <summary>
        /// The binding's namespace, which also prefixes every SOAPAction. Request and response
        /// elements are qualified with it, so a server must answer in this namespace for the
        /// response to deserialize.
        /// </summary>
        public const string ServiceNamespace = "http://tempuri.org/";

        /// <summary>
        /// The SOAPAction is the namespace followed directly by the operation name, with no
        /// separator.
        /// </summary>
        [SoapDocumentMethod(ServiceNamespace + "RalbenorServices_RalbenorOne_License_Information")]
        public Rootobject RalbenorServices_RalbenorOne_License_Information(string Token, string InstallationID)
        {
            // Invoke returns the response's out values, with the Result element at index 0.
            return (Rootobject)Invoke("RalbenorServices_RalbenorOne_License_Information", new object[] { Token, InstallationID })[0];
        }

        [SoapDocumentMethod(ServiceNamespace + "RalbenorServicesGetContentPackageDriverPackv21")]
        public string RalbenorServicesGetContentPackageDriverPackv21(string AccessKey, string InstallationID, string SMBIOS, string SystemSKU, string BaseBoardProduct, string OperatingSystem, string ReleaseVersion, string Manufacturer, string Version, bool ForceOldDriver, bool CloudLink)
        {
            // Each argument travels as an element named after its parameter, and the bools are
            // written as true or false.
            return (string)Invoke("RalbenorServicesGetContentPackageDriverPackv21", new object[] { AccessKey, InstallationID, SMBIOS, SystemSKU, BaseBoardProduct, OperatingSystem, ReleaseVersion, Manufacturer, Version, ForceOldDriver, CloudLink })[0];
        }

        [SoapDocumentMethod(ServiceNamespace + "RalbenorServicesGetContentPackageWin10IPUV20")]
        public string RalbenorServicesGetContentPackageWin10IPUV20(string AccessKey, string InstallationID, Guid UUID, string OperatingSystem, string Edition, string OperatingSystemBuild, string ReleaseID, string SystemLanguage, string Version, bool CloudLink)
        {
            // The Guid is written in its standard string form.
            return (string)Invoke("RalbenorServicesGetContentPackageWin10IPUV20", new object[] { AccessKey, InstallationID, UUID, OperatingSystem, Edition, OperatingSystemBuild, ReleaseID, SystemLanguage, Version, CloudLink })[0];
        }

        [SoapDocumentMethod(ServiceNamespace + "RalbenorServicesRegisterContentPackageWin10IPUV10")]
        public string RalbenorServicesRegisterContentPackageWin10IPUV10(string AccessKey, string InstallationID, string OperatingSystem, string ReleaseID, string SystemLanguage, string Version)
        {
            return (string)Invoke("RalbenorServicesRegisterContentPackageWin10IPUV10", new object[] { AccessKey, InstallationID, OperatingSystem, ReleaseID, SystemLanguage, Version })[0];
        }

        [SoapDocumentMethod(ServiceNamespace + "RalbenorServicesClearAllRegistrationsWin10IPUV10")]
        public string RalbenorServicesClearAllRegistrationsWin10IPUV10(string AccessKey, string InstallationID)
        {
            return (string)Invoke("RalbenorServicesClearAllRegistrationsWin10IPUV10", new object[] { AccessKey, InstallationID })[0];
        }

        [SoapDocumentMethod(ServiceNamespace + "RalbenorServices_CloudLink_GetRalbenorDriverHits")]
        public CDriverStatistic[] RalbenorServices_CloudLink_GetRalbenorDriverHits(string InstallationID)
        {
            // CDriverStatistic declares no properties, so every returned element deserializes to
            // an empty object and only the count of entries carries over.
            return (CDriverStatistic[])Invoke("RalbenorServices_CloudLink_GetRalbenorDriverHits", new object[] { InstallationID })[0];
        }

        [SoapDocumentMethod(ServiceNamespace + "RalbenorServices_CloudLink_GetActiveDriver_ContentPackages")]
        public string[] RalbenorServices_CloudLink_GetActiveDriver_ContentPackages(string InstallationID)
        {
            return (string[])Invoke("RalbenorServices_CloudLink_GetActiveDriver_ContentPackages", new object[] { InstallationID })[0];
        }

        [SoapDocumentMethod(ServiceNamespace + "RalbenorServices_CloudUpdater_GetWin10IPUHitsV10")]
        public CWIN10IPUStatistic[] RalbenorServices_CloudUpdater_GetWin10IPUHitsV10(string InstallationID, string Token)
        {
            return (CWIN10IPUStatistic[])Invoke("RalbenorServices_CloudUpdater_GetWin10IPUHitsV10", new object[] { InstallationID, Token })[0];
        }

        [SoapDocumentMethod(ServiceNamespace + "RalbenorServices_CloudLink_GetActiveWin10IPU_ContentPackages")]
        public string[] RalbenorServices_CloudLink_GetActiveWin10IPU_ContentPackages(string InstallationID)
        {
            return (string[])Invoke("RalbenorServices_CloudLink_GetActiveWin10IPU_ContentPackages", new object[] { InstallationID })[0];
        }

        [SoapDocumentMethod(ServiceNamespace + "RalbenorServices_CloudLink_Upload_Log_V2")]
        public void RalbenorServices_CloudLink_Upload_Log_V2(string InstallationID, string Version, string Log)
        {
            // The response body of a void operation is discarded. A SOAP fault from the server
            // surfaces as a SoapException thrown by Invoke.
            Invoke("RalbenorServices_CloudLink_Upload_Log_V2", new object[] { InstallationID, Version, Log });
        }

        [SoapDocumentMethod(ServiceNamespace + "RalbenorServices_CloudLink_Submit_ChangesV20")]
        public void RalbenorServices_CloudLink_Submit_ChangesV20(string InstallationID, CloudUpdaterChanges Changes, string Log)
        {
            // Changes is written as one nested element whose children are its properties.
            Invoke("RalbenorServices_CloudLink_Submit_ChangesV20", new object[] { InstallationID, Changes, Log });
        }
    }

    /// <summary>
    /// The customer's licence information: one entry per contract.
    /// </summary>
    public class Rootobject
    {
        /// <summary>
        /// The lower-case property names are the wire element names. Renaming a property changes
        /// what the service reads and sends.
        /// </summary>
        public Contract[] contracts { get; set; }
    }

    public class Contract
    {
        public int productId { get; set; }
        public string status { get; set; }
        public string productLine { get; set; }
    }

    public class CloudUpdaterChanges
    {
        public DateTime Date { get; set; }
        public string ServerName { get; set; }
        public string[] MailRecieve { get; set; }
        /// <summary>
        /// Each array is written as a wrapper element with one child per entry.
        /// </summary>
        public CloudUpdaterContractChange[] contractChanges { get; set; }
        public CloudUpdaterContractChange[] contractWarnings { get; set; }
    }

    public class CloudUpdaterContractChange
    {
        public string ContractName { get; set; }
        /// <summary>
        /// Each description becomes one child element under ChangeDescription.
        /// </summary>
        public string[] ChangeDescription { get; set; }
    }

    public class CDriverStatistic
    {
    }

    public class CWIN10IPUStatistic
    {
    }
}
