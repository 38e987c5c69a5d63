/*
 * Reads a two-word command (a command and a method) from the command line and dispatches it to a
 * license check, driver or upgrade content-package lookups, statistics deletion or a Windows 11
 * hardware readiness report, turning each outcome into a process exit code. Main echoes the
 * arguments, lowercases the first two, and routes them through nested switches. Named options are
 * looked up anywhere in the arguments by GetArgumentValue as "--Key value" pairs. Any exception
 * escaping the dispatch is printed and ends as exit code 10. The help writers print exit-code
 * tables, using WordWrap to fold long descriptions, and then wait for Enter.
 */
using GarraTo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;


namespace GarraTo.Services.Console
{
    using Console = System.Console;

    class Program
    {

        #region Statics
        /// <summary>
        /// Returns the version of this assembly
        /// </summary>
        /// <returns></returns>
        public static string GetAssemblyVersion()
        {
            // Any failure while reading the version, such as a null Version, yields an empty
            // string, so the callers that pass it on still get a value.
            try
            {
                AssemblyName n = Assembly.GetExecutingAssembly().GetName();
                return n.Version.Major + "." + n.Version.Minor + "." + n.Version.Build + "." + n.Version.Revision;
            }
            catch
            {
                return "";
            }
        }
        #endregion

        /// <summary>
        /// Expects args[0] as the command and args[1] as the method; all later arguments are only
        /// read through GetArgumentValue, so their order does not matter.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                // Set first so that paths which only print output end with code 0, such as help or
                // an unrecognized command or method.
                Environment.ExitCode = 0;

                string Arguments = "";
                for (int i = 0; i < args.Length; i++)
                {
                    // Each argument is quoted and followed by a space, so {license, x} builds
                    // "'license' 'x' ", which Trim shortens to "'license' 'x'". The quotes make
                    // empty arguments and embedded spaces visible in the echo.
                    Arguments = Arguments + "'" + args[i] + "' ";
                }
                Console.WriteLine("This application is called with arguments: " + Arguments.Trim());


                // With fewer than two arguments there is no method, so only the general help is
                // shown.
                if (args.Length > 1)
                {
                    //Process our ARGS
                    string Command = args[0].ToLower();
                    // Lowercased so that it matches the lowercase case labels below whatever
                    // casing the caller used.
                    string Method = args[1].ToLower();

                    switch (Command.ToLower())
                    {
                        case "license":
                            // Command: License
                            RalbenorOneProduct product;
                            // Enum.TryParse also accepts numeric strings such as "999" and comma
                            // lists; IsDefined rejects any value that is not a single named
                            // member, so only real product names reach the license check.
                            if (Enum.TryParse(Method, true, out product) && Enum.IsDefined(typeof(RalbenorOneProduct), product))
                            {
                                // Every result other than AccessGranted sets exit code 30, the
                                // code that WriteWin10IPUHelp lists for a missing license.
                                LicenseResults LR = License.GetInstance("").CheckLicenseForServiceEnum(product);
                                Console.WriteLine(License.GetLicenseResultNice(LR));
                                if (LR != LicenseResults.AccessGranted)
                                    Environment.ExitCode = 30;
                            }
                            else
                                Console.WriteLine("Error: Method '" + Method + "' not recognized");
                            break;

                        // Within this command, an unrecognized method prints an error and then the
                        // driver help text.
                        case "capadrivers":
                            switch (Method)
                            {
                                case "getcontentpackage":
                                    // Command: RalbenorDrivers GetContentPackage
                                    // Check GetArgument on individual methods
                                    RalbenorDrivers driver = new RalbenorDrivers("");
                                    // The version of this console assembly is passed on to the
                                    // lookup, or an empty string if it could not be read.
                                    string _Version = GetAssemblyVersion();
                                    int ErrorCode = 0;
                                    // Options are read without the throw flag, so a missing option
                                    // arrives as an empty string rather than stopping the run.
                                    string returnstring = driver.GetContentPackage(
                                        GetArgumentValue("BaseBoardProduct", args),
                                        GetArgumentValue("SMBIOS", args),
                                        GetArgumentValue("SystemSKU", args),
                                        GetArgumentValue("OperatingSystem", args),
                                        GetArgumentValue("ReleaseVersion", args),
                                        GetArgumentValue("LogFile", args),
                                        GetArgumentValue("Manufacturer", args),
                                        _Version,
                                        GetArgumentValue("ForceOlderDriver", args),
                                        GetArgumentValue("UseNewestDriverPackFromGarraTo", args), false, out ErrorCode);

                                    // A nonzero error code from the call becomes the exit code
                                    // unchanged and takes precedence over the returned text.
                                    if (ErrorCode != 0)
                                        Environment.ExitCode = ErrorCode;
                                    else
                                    {
                                        // Compared in upper case, so differences in the casing of
                                        // the returned message do not matter. Any text not listed
                                        // counts as success, and a null return throws here and
                                        // ends as exit code 10.
                                        switch (returnstring.ToUpper())
                                        {
                                            case "NO DRIVERPACK FOUND":
                                                Environment.ExitCode = 21;
                                                break;
                                            case "THERE IS ONLY OLDER DRIVERPACKS AVAILABLE THAN YOUR WINDOWS RELEASE VERSION":
                                                Environment.ExitCode = 22;
                                                break;
                                            default:
                                                Environment.ExitCode = 0;
                                                break;
                                        }
                                    }

                                    break;
                                // Passes exactly the same arguments and the same final flag as the
                                // getcontentpackage case, so both methods reach an identical
                                // GetContentPackage call and map results the same way.
                                case "getcontentpackagewinpe":
                                    // Command: RalbenorDrivers GetContentPackageWinPE
                                    // Check GetArgument on individual methods
                                    RalbenorDrivers driverWinPE = new RalbenorDrivers("");
                                    string _Version2 = GetAssemblyVersion();
                                    int ErrorCode2 = 0;
                                    string returnstring2 = driverWinPE.GetContentPackage(
                                        GetArgumentValue("BaseBoardProduct", args),
                                        GetArgumentValue("SMBIOS", args),
                                        GetArgumentValue("SystemSKU", args),
                                        GetArgumentValue("OperatingSystem", args),
                                        GetArgumentValue("ReleaseVersion", args),
                                        GetArgumentValue("LogFile", args),
                                        GetArgumentValue("Manufacturer", args),
                                        _Version2,
                                        GetArgumentValue("ForceOlderDriver", args),
                                        GetArgumentValue("UseNewestDriverPackFromGarraTo", args), false, out ErrorCode2);

                                    if (ErrorCode2 != 0)
                                        Environment.ExitCode = ErrorCode2;
                                    else
                                    {
                                        // The mapping matches the getcontentpackage case: 21 for
                                        // no driverpack, 22 for only older driverpacks, and 0
                                        // otherwise.
                                        switch (returnstring2.ToUpper())
                                        {
                                            case "NO DRIVERPACK FOUND":
                                                Environment.ExitCode = 21;
                                                break;
                                            case "THERE IS ONLY OLDER DRIVERPACKS AVAILABLE THAN YOUR WINDOWS RELEASE VERSION":
                                                Environment.ExitCode = 22;
                                                break;
                                            default:
                                                Environment.ExitCode = 0;
                                                break;
                                        }
                                    }

                                    break;
                                case "help":
                                    WriteRalbenorDriverHelp();
                                    break;
                                default:
                                    // Method not recognized
                                    Console.WriteLine("Error: Method '" + Method + "' not recognized");
                                    WriteRalbenorDriverHelp();
                                    break;
                            }
                            break;
                        // Both command names fall through to one shared branch.
                        case "win10ipu":
                        case "capawinupgrade":
                            switch (Method)
                            {
                                case "getcontentpackage":
                                    // Command: RalbenorWinUpgrade GetContentPackage
                                    // Check GetArgument on individual methods
                                    Win10IPU win10ipu = new Win10IPU("");
                                    int ErrorCode = 0;
                                    // These options are required: a missing or empty value throws
                                    // in GetArgumentValue, is caught in Main and gives exit code
                                    // 10. The build version comes from
                                    // License.WindowsBuildVersion_Get rather than from the
                                    // arguments.
                                    string returnstring = win10ipu.GetContentPackage(
                                        GetArgumentValue("OperatingSystem", args, true),
                                        GetArgumentValue("Edition", args, true),
                                        License.WindowsBuildVersion_Get(),
                                        GetArgumentValue("ReleaseID", args, true),
                                        GetArgumentValue("SystemLanguage", args, true),
                                        GetAssemblyVersion(), false, out ErrorCode);

                                    if (ErrorCode != 0)
                                        Environment.ExitCode = ErrorCode;
                                    else
                                    {
                                        // Only the "NO CONTENTPACKAGE FOUND" text maps to 21;
                                        // every other returned text is success.
                                        switch (returnstring.ToUpper())
                                        {
                                            case "NO CONTENTPACKAGE FOUND":
                                                Environment.ExitCode = 21;
                                                break;
                                            default:
                                                Environment.ExitCode = 0;
                                                break;
                                        }
                                    }
                                    break;

                                case "registercontentpackage":
                                    // Command: RalbenorWinUpgrade RegisterContentPackage
                                    // Check GetArgument on individual methods
                                    Win10IPU win10IPURegister = new Win10IPU("");
                                    int errorcode3 = 0;
                                    // OperatingSystem, ReleaseID and SystemLanguage are all
                                    // required here, so an empty one ends the run with exit code
                                    // 10 before the call is made.
                                    string returnString3 = win10IPURegister.RegisterContentPackage(GetArgumentValue("OperatingSystem", args, true), GetArgumentValue("ReleaseID", args, true), GetArgumentValue("SystemLanguage", args, true), GetAssemblyVersion(), out errorcode3);
                                    if (errorcode3 != 0)
                                        Environment.ExitCode = errorcode3;
                                    else
                                    {
                                        // Whatever text is returned, the outcome is decided by the
                                        // error code alone, and exit code 0 is set when it is
                                        // zero.
                                        string Result = returnString3.ToUpper();
                                        Environment.ExitCode = 0;
                                    }
                                    break;
                                case "clearstat":
                                    //RalbenorWinUpgrade ClearStat
                                    // Check GetArgument on individual methods
                                    Win10IPU win10ipuclear = new Win10IPU("");
                                    int errorcode = 0;
                                    // Takes no options; only the error code returned through the
                                    // out parameter decides the exit code.
                                    string returnString = win10ipuclear.DeleteStatistics(out errorcode);
                                    if (errorcode != 0)
                                        Environment.ExitCode = errorcode;
                                    else
                                    {
                                        string result = returnString.ToUpper();
                                        Environment.ExitCode = 0;
                                    }
                                    break;
                                case "help":
                                    WriteWin10IPUHelp();
                                    break;
                                default:
                                    // Method not recognized
                                    Console.WriteLine("Error: Method '" + Method + "' not recognized");
                                    WriteWin10IPUHelp();
                                    break;
                            }
                            break;

                        case "windows11":
                            switch (Method)
                            {
                                case "hardwarereadiness":
                                    // Validate is given a fixed key path. Each entry in _Readiness
                                    // is then printed as a block framed by separator lines,
                                    // showing its name, ready flag and reason.
                                    Windows11.HardwareReadiness hardwareReadiness = GarraTo.Services.Windows11.HardwareReadiness.Validate("SOFTWARE\\GarraTo\\CustomFeature\\Windows11HWReady");
                                    foreach ( Windows11.HardwareReadyDetail readyDetail in hardwareReadiness._Readiness)
                                    {
                                        Console.WriteLine("-------------------------------------------------");
                                        Console.WriteLine("Readyness: " + readyDetail.Name);
                                        Console.WriteLine("Ready: " + readyDetail.Ready);
                                        Console.WriteLine("Readyness result: " + readyDetail.ReadyReason);
                                        Console.WriteLine("-------------------------------------------------");
                                    }

                                    break;
                                // An unrecognized method under windows11 prints the driver
                                // exit-code help.
                                default:
                                    // Method not recognized
                                    Console.WriteLine("Error: Method '" + Method + "' not recognized");
                                    WriteRalbenorDriverHelp();
                                    break;
                            }
                            break;

                        default:
                            // An unknown command prints an error and the general help, and the
                            // exit code stays 0.
                            Console.WriteLine("Error: Command '" + Command + "' not recognized");
                            WriteHelp();
                            break;
                    }
                }
                else
                    WriteHelp();




            }
            catch (Exception e)
            {
                // Only the message is printed, not the stack trace. Code 10 matches the "Exception
                // has occured" row in both help tables.
                Console.WriteLine("Error: " + e.Message);
                Environment.ExitCode = 10;
            }



        }

        /// <summary>
        /// Prints a blank line and then blocks until Enter is pressed or input ends.
        /// </summary>
        private static void WriteHelp()
        {
            Console.WriteLine("");
            Console.ReadLine();
        }

        /// <summary>
        /// Codes 21 and 22 are the ones Main sets from the returned text. Codes 23 and 24 are not
        /// assigned in Main directly and can only reach the exit code through the ErrorCode
        /// pass-through.
        /// </summary>
        private static void WriteRalbenorDriverHelp()
        {
            Console.WriteLine("Exit Codes:");
            Console.WriteLine("0  : Success");
            Console.WriteLine("10 : Exception has occured");
            Console.WriteLine("21 : No Driverpack found");
            // Replacing each newline with a newline plus five spaces aligns continuation lines
            // under the text after the five-character "22 : " prefix. This 75-character text fits
            // in 77 characters as one line. WordWrap still ends it with a newline, so the output
            // is the text followed by a line of five spaces.
            Console.WriteLine("22 : " + WordWrap("There is only older DriverPacks available than your windows release version", 77).Replace(Environment.NewLine, Environment.NewLine + "     "));
            Console.WriteLine("23 : " + WordWrap("--UseNewestDriverPackFromGarraTo is False and no older version of the driverpack was found in on premise RalbenorInstaller", 77).Replace(Environment.NewLine, Environment.NewLine + "     "));
            Console.WriteLine("24 : " + WordWrap("--UseNewestDriverPackFromGarraTo is False and an older version of the driverpack was found in on premise RalbenorInstaller", 77).Replace(Environment.NewLine, Environment.NewLine + "     "));

            Console.WriteLine("Press Enter for closing...");
            Console.ReadLine();
        }

        /// <summary>
        /// Code 30 is set by the license command whenever access is not granted.
        /// </summary>
        private static void WriteWin10IPUHelp()
        {
            Console.WriteLine("Exit Codes:");
            Console.WriteLine("0  : Success");
            Console.WriteLine("10 : Exception has occured");
            Console.WriteLine("21 : No Contentpackage found");
            Console.WriteLine("30 : No license could be found for RalbenorWinUpgrade");
            Console.WriteLine("Press Enter for closing...");
            Console.ReadLine();
        }

        private void ShowSyntax()
        {
            // Exceptions thrown while writing the usage text are swallowed, so the method always
            // returns normally.
            try
            {
                Console.WriteLine(" ");
                Console.WriteLine("Copies a file from a nearby BaseAgent");
                Console.WriteLine("  ");
                Console.WriteLine("  BaCopy source [destination] [/cmpid:cmpid] [/debug] [/fe:url] [/iid:installationid] ");
                Console.WriteLine("                [/retries:retries] [/timeout:seconds] [/log:packagelog] ");
                Console.WriteLine("  ");
                Console.WriteLine("  source                   The relative path of the file to copy");
                Console.WriteLine("                           Example: computerjobs/vmware/v1/zip/capainstaller.kit");
                Console.WriteLine("");
                Console.WriteLine("");
                Console.WriteLine("");
                Console.WriteLine("  destination              The local path/filename of the new file");
                Console.WriteLine("                           Example: x:\\vmwaretools\\capainstaller.kit");
                Console.WriteLine("                           If not stated, the file will be downloaded to the current directory");
                Console.WriteLine("  /c|cmpid:cmpid           The RalbenorInstaller Management Point ID, i.e.: 2");
                Console.WriteLine("                           This variable is only required if a BaseAgent is not installed");
                Console.WriteLine("  /d|debug                 Tells the program to log debug information");
                Console.WriteLine("                           If not stated, the program will follow the GBDebug reg variable");
                Console.WriteLine("  /f|fe:feurl              The Front-end url to use as a fall-back when");
                Console.WriteLine("                           there are no peers available to fetch the source file");
                Console.WriteLine("  /i|iid:installationid    The installationid of the installation");
                Console.WriteLine("                           Example: 5FB623E3-74AA-459A-A1DE-9043C5497B9B");
                Console.WriteLine("  /l|log:packagelogFile    The package log file installationid of the installation");
                Console.WriteLine("                           Example: C:\\Program Files\\RalbenorInstaller\\Client\\Logs\\");
                Console.WriteLine("                           DMAAS - Handle Client Migration.Log");
                Console.WriteLine("  /r|retries:retries       The number of times to retry the file download if the  ");
                Console.WriteLine("                           MD5 differs between source and destination");
                Console.WriteLine("  /t|timeout:seconds       The amount ot time in seconds to wait for any peer");
                Console.WriteLine("                           to respond before timing out. Default is 5 seconds");
                Console.WriteLine("                                                                     ");
                Console.WriteLine("  Example:");
                Console.WriteLine("    BaCopy computerjobs/vmware/v1/zip/capainstaller.kit x:\\vmware\\capainstaller.kit /i:5FB623E3-74AA-459A-A1DE-9043C5497B9B /c:2");
                Console.WriteLine("  ");
                Console.WriteLine("  Errorcodes:");
                Console.WriteLine("    In case of an error occurring, BaCopy will always return an error code, making it possible to verify execution from a script");
                Console.WriteLine("    The error codes that can be returned are:");
            }
            catch
            { }//eat
        }

        /// <summary>
        /// Wraps text to a maximum width, preserving whitespace but trimming whitespace before and after text,
        /// and treating hyphens as split points. A case that is not currently handled is sequences of several
        /// whitespaces that span across the width boundary -- then "x - width" whitespaces are preserved...
        /// </summary>
        public static string WordWrap(string text, int width = 77)
        {
            StringBuilder lines = new StringBuilder(); // Lines returned
            // The positions of newline characters; a newline within reach always forces a break
            // there.
            List<Match> mandatory = Regex.Matches(text, @"\n").Cast<Match>().ToList();
            // Candidate breaks are whitespace runs, the zero-width position right after a hyphen,
            // comma, period or semicolon, and the end of the text. A break after punctuation keeps
            // that character at the end of the current line.
            List<Match> boundaries = Regex.Matches(text, @"\s+|(?<=[-,.;])|$").Cast<Match>().ToList();

            int start = 0;
            // Each pass emits one line and moves start past the chosen break; the loop ends once
            // start reaches the end of the text.
            while (start < text.Length) {
                // Find takes the first newline between start and start plus width, so an early
                // newline beats any later boundary on the same line.
                Match split = mandatory.Find(z => (z.Index >= start) && (!(z.Index > (start + width)))); // Find first match after mandatory line break not to far away
                // FindLast picks the boundary closest to the width limit, which packs as many
                // words as fit onto the line. The "$" alternative matches at text.Length, so the
                // tail of the text always offers a boundary once it is within reach. A zero-width
                // boundary at start itself is skipped, as it would never move start on.
                if (split == null) split = boundaries.FindLast(z => (z.Index >= start) && (z.Index > start || z.Length > 0) && (!(z.Index > (start + width)))); // If no line break found, fallback to last match/word before max width
                // Reached only when no whitespace, punctuation or end of text falls after start within
                // width characters, for example a single word longer than 77 characters.
                if (split == null) // If no break available, hard break at width end
                {
                    // Here more than width characters remain after start, because otherwise the
                    // end-of-text boundary would have been in reach; so a width-long substring
                    // always exists.
                    lines.AppendLine(text.Substring(start, width));
                    start += width;
                }
                else // Break found, out it goes (Considering that there might be severalspaces/tabs after break, these would be trimmed/removed by start + width in next - and we need to preserve internal whitespace otherwise)
                {
                    // The text before the boundary becomes one line. A whitespace boundary at start
                    // produces an empty line, for example text that begins with a newline.
                    lines.AppendLine(text.Substring(start, split.Index - start));
                    // Adding the match length drops the whitespace run or newline itself, while
                    // zero-width punctuation breaks drop nothing. For example, "a-b" with width 2
                    // breaks after the hyphen at index 2, giving "a-". The next pass skips the
                    // zero-width break at start and uses the end at index 3, giving "b".
                    start = split.Index + split.Length;
                }
            }
            // Every line, including the last, ends with a newline, which callers that replace
            // newlines must allow for.
            return lines.ToString();
        }

        /// <summary>
        /// Get the value of a specific argument by key
        /// </summary>
        /// <param name="ArgumentKey"></param>
        /// <param name="Args"></param>
        /// <returns></returns>
        private static string GetArgumentValue(string ArgumentKey, string[] Args, bool ThrowOnEmptyValue = false)
        {
            // Stays empty when the key is absent or is the last argument with no value after it.
            string _ReturnString = "";
            for (int i = 0; i < Args.Length; i++)
            {
                // The key matches case-insensitively with a "--" prefix. The following token is
                // taken as the value as it stands, even if it looks like another option. For
                // example, {capadrivers, getcontentpackage, --SMBIOS, abc} gives "abc" for the key
                // "SMBIOS".
                if (Args[i].ToLower() == "--" + ArgumentKey.ToLower())
                {
                    // Only the first occurrence that has a following token is used; later repeats
                    // of the same key are ignored.
                    if (Args.Length > i + 1)
                    {
                        _ReturnString = Args[i + 1];
                        break;
                    }

                }
            }
            // With the flag set, a missing key and an explicitly empty value both throw. The
            // exception is caught in Main, whose handler prints the message and sets exit code 10.
            if (ThrowOnEmptyValue && string.IsNullOrEmpty(_ReturnString))
                throw new Exception("Arguments / Syntaks Error (Argument '" + ArgumentKey + "') has an empty value");

            return _ReturnString;
        }
    }
}
