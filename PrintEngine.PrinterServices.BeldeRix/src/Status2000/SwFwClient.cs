/*
 * Talks to the printer by starting an external client program and exchanging files with it in the
 * temp folder. Each request first writes or names an XML file. PerformOp then runs the client with
 * the printer name, operation, URI, a per-instance response-header file and the data file, and
 * polls until both files appear or a timeout passes; the first header line must contain "OK". The
 * GET helpers then load the returned XML, while the PUT and POST helpers build theirs beforehand
 * from fixed templates. CleanFiles removes leftover response files older than an hour, and the
 * static constructor runs it once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using PrintEngine.Logging;
using Utils;

namespace Status2000
{
    internal class SwFwClient
    {
        private string _swfwClientPath;
        private string _printerName;
        /// <summary>
        /// Set once in the static constructor; Path.GetTempPath ends with a directory separator,
        /// which is why paths below are built by plain concatenation.
        /// </summary>
        private static readonly string _tempPath;
        private readonly string _returnHeader;
        private long _elapsedMs;
        private string _response;

        private static readonly XNamespace Prdcfgdyn2 =
            "http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2009/03/16";
        private static readonly XNamespace Dd = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/";

        private static readonly XNamespace Internalprintdyn =
            "http://www.hp.com/schemas/imaging/con/ledm/internalprintdyn/2008/03/21";

        private const string ProductConfigFile = "ProductConfigDyn.xml";
        private const string ProductStatusFile = "ProductStatusDyn.xml";
        private const string ConsumableConfigFile = "ConsumableConfigDyn.xml";
        private const string InternalPrintDyn = "InternalPrintDyn.xml";
        private const string ResponseExtension = ".J5000.Response.TXT";
        private static object _lockObject;
        /// <summary>
        /// Milliseconds PerformOp waits for the client's files; polling every 100 ms gives about 50
        /// checks.
        /// </summary>
        private const int TIMEOUT = 5000;   //Max delay period for printer to respond!

        static SwFwClient()
        {
            _lockObject = new object();
            _tempPath = Path.GetTempPath();
            lock (_lockObject)
            {
                try
                {
                    // The leading dot is dropped here and CleanFiles puts "*." in front, so the
                    // pattern is the same as for the full extension.
                    CleanFiles(ResponseExtension.Substring(1));
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        private readonly string GuidPrefix = Guid.NewGuid().ToString();
        /// <summary>
        /// Each instance gets its own GUID, so the response-header file in _returnHeader is not
        /// shared with other instances. The client path here is only a default, which PerformOp
        /// replaces when no file exists there.
        /// </summary>
        public SwFwClient()
        {
            _swfwClientPath = "C:\\Program Files\\Syranex Corp\\BeldeRix\\Bin\\SwFwClient.exe";
            _returnHeader = Path.Combine(_tempPath, GuidPrefix + ResponseExtension);
            _elapsedMs = 0;
        }

        /// <summary>
        /// Deletes files in the temp folder that match the suffix and were created more than an
        /// hour ago: a file created 90 minutes ago is removed, one created 30 minutes ago is kept.
        /// A file that cannot be read or deleted is logged and skipped, and a null or empty suffix
        /// does nothing.
        /// </summary>
        public static void CleanFiles(string filename_suffix)
        {
            if (string.IsNullOrEmpty(filename_suffix) || (filename_suffix.Length < 1))
                return;

            var now = DateTime.UtcNow;
            string extension = ((filename_suffix[0] != '.') ? ("*." + filename_suffix) : ("*" + filename_suffix));
            foreach (var file in Directory.EnumerateFiles(_tempPath, extension))
            {
                try
                {
                    var creationTime = System.IO.File.GetCreationTimeUtc(file);
                    if (now.Subtract(creationTime).TotalHours > 1.0)
                    {
                        System.IO.File.Delete(file);
                    }
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }
            }
        }

        /// <summary>
        /// Utility to set Printer property.
        /// </summary>
        public string PrinterName
        {
            // Write-only, and it must be set before any request, because it is the first client
            // argument and part of GET file names.
            set { _printerName = value; }
        }

        /// <summary>
        /// Elapsed time for LEDM request.
        /// </summary>
        public long ElapseTime
        {
            get { return (_elapsedMs); }
        }

        /// <summary>
        /// Response from LEDM request.
        /// </summary>
        public string Response
        {
            // Holds the first line of the most recently read response header; an operation that
            // fails before reading one leaves the previous value.
            get { return (_response); }
        }
        
        /// <summary>
        /// Generate XML file for PUT command and post paramater to printer.
        /// </summary>
        public bool PutCommand(string command, string xmlFile)
        {
            // The command text becomes the content of the TorlafenStatus element; the element
            // lookups only guard against a template without it.
            string xModel = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ProductConfigDyn xmlns=\"http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2009/03/16\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2009/03/16 ProductConfigDyn.xsd\"><ProductSettings><TorlafenStatus xmlns=\"http://www.hp.com/schemas/imaging/con/dictionaries/1.0/\"></TorlafenStatus></ProductSettings></ProductConfigDyn>";
            XDocument xdoc = XDocument.Parse(xModel);
            if (xdoc.Root != null)
            {
                var psNode=xdoc.Root.Element(Prdcfgdyn2 + "ProductSettings");
                if (psNode != null)
                {
                    var torlafenStatus = psNode.Element(Dd + "TorlafenStatus");
                    if (torlafenStatus != null) torlafenStatus.Value = command;
                }
            }
            // The name is relative to the temp folder. Any old file there is removed first, and a
            // failed delete ends the call with false before anything is sent.
            xmlFile = _tempPath + xmlFile;
            try
            {
                File.Delete(xmlFile);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
                return false;
            }
            xdoc.Save(xmlFile);
            return (PerformOp("PUT", "/DevMgmt/ProductConfigDyn.xml", xmlFile));
        }

        public bool PostCleanCommand(string command)
        {
            string xTemplate = "<InternalPrintDyn xmlns=\"http://www.hp.com/schemas/imaging/con/ledm/internalprintdyn/2008/03/21\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.hp.com/schemas/imaging/con/ledm/internalprintdyn/2008/03/21 InternalPrintDyn.xsd\"><JobType></JobType></InternalPrintDyn>";
            XDocument xdoc = XDocument.Parse(xTemplate);
            if (xdoc.Root != null)
            {
                var jobTypeNode = xdoc.Root.Element(Internalprintdyn + "JobType");
                if (jobTypeNode != null) jobTypeNode.Value = command;
            }
            // A fixed file name in the temp folder, overwritten on each call.
            string xmlFile = _tempPath+InternalPrintDyn;
            xdoc.Save(xmlFile);
            return (PerformOp("post", "/DevMgmt/InternalPrintDyn.xml", xmlFile));
        }

        /// <summary>
        /// Peforms LEDM request
        /// </summary>
        public bool GetLEDM(string uriFile, string xmlFile, ref XDocument xDoc)
        {
            bool bStatus = false;
            xDoc = null;

            // The printer name, with characters not allowed in file names replaced, keeps each
            // printer's files apart; a null name just leaves the part before the hyphen empty.
            string xmlFilePath = _tempPath + SafeFileName(_printerName) + "-" + xmlFile;
            // Removing a stale copy first ensures that the file loaded below was written by this
            // request; if it cannot be removed, no request is made.
            if (MyFile.Delete(xmlFilePath))
            {
                if (PerformOp("GET", "/DevMgmt/" + uriFile, xmlFilePath))
                {
                    var clientStopWatch = new Stopwatch();
                    clientStopWatch.Start();
                    // The file may still be incomplete when it appears, so loading is retried
                    // without a pause for up to 100 ms, and each load error is logged before the
                    // next try.
                    do
                    {
                        try
                        {
                            xDoc = XDocument.Load(xmlFilePath);
                        }
                        catch (Exception ex)
                        {
                            var message = ex.Message;
                            ProxyLogger.Instance.Error(ex);
                        }
                        if (xDoc != null)
                        {
                            bStatus = true;
                            break;
                        }
                    } while (clientStopWatch.ElapsedMilliseconds < 100);
                }
            }
            return (bStatus);
        }

        /// <summary>
        /// To receive Network Ip Address through /IoMgmt/Adapters
        /// </summary>
        public bool GetLEDMIo(string xmlFile, ref XDocument xDoc)
        {
            bool bStatus = false;
            xDoc = null;

            string xmlFilePath = _tempPath + SafeFileName(_printerName) + "-" + xmlFile;
            if (MyFile.Delete(xmlFilePath))
            {
                // Same flow as GetLEDM, but with a fixed adapters URI instead of a caller-chosen
                // file.
                if (PerformOp("GET", "/IoMgmt/Adapters", xmlFilePath))
                {
                    var clientStopWatch = new Stopwatch();
                    clientStopWatch.Start();
                    do
                    {
                        try
                        {
                            xDoc = XDocument.Load(xmlFilePath);
                        }
                        catch (Exception ex)
                        {
                            var message = ex.Message;
                            ProxyLogger.Instance.Error(ex);
                        }
                        if (xDoc != null)
                        {
                            bStatus = true;
                            break;
                        }
                    } while (clientStopWatch.ElapsedMilliseconds < 100);
                }
            }
            return (bStatus);
        }

        /// <summary>
        /// creates a list of response headers and wait for specific header or timeout
        /// </summary>
        private bool PerformOp(string operation, string ledmURI, string xmlFile)
        {
            bool validOp = false;
            var swClient = new Stopwatch();
            // The header file's presence signals completion, so an old one must be gone first; if
            // it cannot be deleted, the operation fails without starting the client.
            if (!MyFile.Delete(_returnHeader))
                return false;

            try
            {
                var clientProcess = new System.Diagnostics.Process();
                // Falls back to SwFwClient.exe beside this assembly; the new path is kept for
                // later calls on this instance.
                if (!File.Exists(_swfwClientPath))
                {
                    // update SwfwClient path for dll user
                    _swfwClientPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)+"\\SwFwClient.exe";
                }
                clientProcess.StartInfo.FileName = _swfwClientPath;
                // Each argument is quoted separately, so names with spaces or quotes reach the
                // client as single arguments.
                clientProcess.StartInfo.Arguments = string.Format("{0} {1} {2} {3} {4}",
                                                                  QuoteArgument(_printerName), QuoteArgument(operation),
                                                                  QuoteArgument(ledmURI),
                                                                  QuoteArgument(_returnHeader),
                                                                  QuoteArgument(xmlFile));
                clientProcess.StartInfo.WorkingDirectory = _tempPath;
                clientProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                clientProcess.StartInfo.UseShellExecute = true;
                // The process is not waited on; completion is judged only from the files it
                // writes.
                clientProcess.Start();

                swClient.Start();
                while (swClient.ElapsedMilliseconds < TIMEOUT)
                {
                    // Both files must exist; the header alone is not enough.
                    if (File.Exists(_returnHeader) && File.Exists(xmlFile))
                    {
                        swClient.Stop();
                        _elapsedMs = swClient.ElapsedMilliseconds;
                        validOp = true;
                        break;
                    }

                    Thread.Sleep(100);
                }
                if (validOp)
                {
                    using (StreamReader returnHeader = new StreamReader(_returnHeader))
                    {
                        _response = returnHeader.ReadLine();
                        // A missing first line, or one without "OK", counts as failure even though
                        // the files arrived.
                        if ((_response == null) || !_response.Contains("OK"))
                            validOp = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a failure to start the process, is logged and turned into
                // false.
                ProxyLogger.Instance.Error(ex);
                validOp = false;
            }

            return validOp;
        }

        /// <summary>
        /// Wraps a value in quotes as a single command line argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var builder = new StringBuilder("\"");
            int backslashes = 0;
            // Backslashes are counted and written only once the next character is known: doubled
            // plus one before a quote, unchanged before anything else. For example, a\"b becomes
            // a, three backslashes, a quote and b, all inside quotes, and a null value becomes an
            // empty quoted argument.
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so that the closing quote is not escaped; C:\dir\
            // becomes "C:\dir\\".
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        /// <summary>
        /// Replaces characters not allowed in a file name, such as path separators, with '_'.
        /// </summary>
        private static string SafeFileName(string name)
        {
            if (name == null)
                return null;
            // Splitting on the invalid characters and rejoining with "_" replaces each one, so
            // \\server\printer becomes __server_printer.
            return string.Join("_", name.Split(Path.GetInvalidFileNameChars()));
        }
    }
}
