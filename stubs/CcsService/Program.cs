// Stand-in for the CCS web service, which can't be had here. Not the real service: it listens on
// 127.0.0.1 at the port given (mono CcsService.exe PORT [DATA_FOLDER]) and answers the SOAP 1.1
// document/literal requests of the GarraTo.Services client for the operations the code reaches:
// - RalbenorServices_RalbenorOne_License_Information: a licence server that always refuses: every
//   token and installation gets customer info with no contracts, so every product reads Denied.
// - RalbenorServices_CloudLink_Upload_Log_V2: the log, un-base64ed and un-GZipped, is kept as
//   DATA_FOLDER/logs/INSTALLATIONID_VERSION.log.
// - RalbenorServices_CloudLink_Submit_ChangesV20: kept as the mail the service would send, in
//   DATA_FOLDER/mail/.
// Any other operation gets a SOAP fault. DATA_FOLDER defaults to ./CcsData.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace GarraTo.Services.Stubs
{
    class Program
    {
        const string ServiceNamespace = "http://tempuri.org/";
        static string DataFolder;

        static void Main(string[] args)
        {
            DataFolder = Path.GetFullPath(args.Length > 1 ? args[1] : "CcsData");
            HttpListener Listener = new HttpListener();
            Listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            Listener.Start();
            Console.WriteLine("CCS stand-in listening on http://127.0.0.1:" + args[0] + "/, data in " + DataFolder);
            while (true)
            {
                HttpListenerContext Context = Listener.GetContext();
                string Response;
                try
                {
                    XElement Operation = XDocument.Load(Context.Request.InputStream).Root.Elements().First(e => e.Name.LocalName == "Body").Elements().First();
                    Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + Operation.Name.LocalName);
                    Response = Answer(Operation);
                    Context.Response.StatusCode = 200;
                }
                catch (Exception Ex)
                {
                    Console.WriteLine("Fault: " + Ex.Message);
                    Response = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + System.Security.SecurityElement.Escape(Ex.Message) + "</faultstring></soap:Fault>";
                    Context.Response.StatusCode = 500;
                }
                byte[] Bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + Response + "</soap:Body></soap:Envelope>");
                Context.Response.ContentType = "text/xml; charset=utf-8";
                Context.Response.OutputStream.Write(Bytes, 0, Bytes.Length);
                Context.Response.Close();
            }
        }

        static string Answer(XElement Operation)
        {
            string Name = Operation.Name.LocalName;
            switch (Name)
            {
                case "RalbenorServices_RalbenorOne_License_Information":
                    return Wrap(Name, "<" + Name + "Result><contracts /></" + Name + "Result>");

                case "RalbenorServices_CloudLink_Upload_Log_V2":
                    using (GZipStream Zip = new GZipStream(new MemoryStream(Convert.FromBase64String(Value(Operation, "Log"))), CompressionMode.Decompress))
                    using (StreamReader Reader = new StreamReader(Zip, Encoding.UTF8))
                        Save("logs", Value(Operation, "InstallationID") + "_" + Value(Operation, "Version") + ".log", Reader.ReadToEnd());
                    return Wrap(Name, "");

                case "RalbenorServices_CloudLink_Submit_ChangesV20":
                    XElement Changes = Child(Operation, "Changes");
                    StringBuilder Mail = new StringBuilder();
                    Mail.AppendLine("To: " + string.Join("; ", Strings(Child(Changes, "MailRecieve"))));
                    Mail.AppendLine("Subject: Changes on " + Value(Changes, "ServerName") + " (" + Value(Operation, "InstallationID") + ")");
                    Mail.AppendLine("Date: " + Value(Changes, "Date"));
                    foreach (string List in new[] { "contractChanges", "contractWarnings" })
                    {
                        Mail.AppendLine().AppendLine(List == "contractChanges" ? "Changes:" : "Warnings:");
                        foreach (XElement Contract in Child(Changes, List)?.Elements() ?? Enumerable.Empty<XElement>())
                        {
                            Mail.AppendLine("  " + Value(Contract, "ContractName"));
                            foreach (string Description in Strings(Child(Contract, "ChangeDescription")))
                                Mail.AppendLine("    - " + Description);
                        }
                    }
                    string Log = Value(Operation, "Log");
                    if (!string.IsNullOrEmpty(Log))
                        Mail.AppendLine().AppendLine("Attached log:").Append(Log);
                    Save("mail", DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "_" + Value(Operation, "InstallationID") + ".txt", Mail.ToString());
                    return Wrap(Name, "");

                default:
                    throw new Exception("The stand-in does not serve " + Name);
            }
        }

        static string Wrap(string Name, string Content)
        {
            return "<" + Name + "Response xmlns=\"" + ServiceNamespace + "\">" + Content + "</" + Name + "Response>";
        }

        static XElement Child(XElement Parent, string Name)
        {
            return Parent.Elements().FirstOrDefault(e => e.Name.LocalName == Name);
        }

        static string Value(XElement Parent, string Name)
        {
            XElement Element = Child(Parent, Name);
            return Element == null ? "" : Element.Value;
        }

        static string[] Strings(XElement List)
        {
            return List == null ? new string[0] : List.Elements().Select(e => e.Value).ToArray();
        }

        static void Save(string Folder, string FileName, string Text)
        {
            Directory.CreateDirectory(Path.Combine(DataFolder, Folder));
            File.WriteAllText(Path.Combine(DataFolder, Folder, FileName), Text);
            Console.WriteLine("  kept " + Path.Combine(Folder, FileName));
        }
    }
}
