/*
 * Collects bidi requests in one request container and sends them to a named printer in a single
 * exchange. The command classes add requests through QueueRequest, and Execute then binds a new
 * bidi spooler object to the printer with user access. It sends the container with the "Get" or
 * "Set" action and unbinds afterwards. Failures are logged at debug level; a
 * NullReferenceException, or a COMException carrying one specific error code, is swallowed, and
 * all other exceptions are rethrown.
 */
using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace PrintEngine.PrinterServices
{
    internal static class BidiSplConstants
    {
        /// <summary>
        /// Access flags requiring administrative access object.
        /// </summary>
        public const uint BIDI_ACCESS_ADMINISTRATOR = 0x00000001;
        /// <summary>
        /// Accesss flags requiring user access to object.
        /// </summary>
        public const uint BIDI_ACCESS_USER = 0x00000002;

        /// <summary>
        ///  BiDi Actions.
        /// </summary>
        public const string BIDI_ACTION_ENUM_SCHEMA = "EnumSchema";
        public const string BIDI_ACTION_SET = "Set";
        public const string BIDI_ACTION_GET = "Get";

        /// <summary>
        /// These class IDs are turned into COM types with Type.GetTypeFromCLSID.
        /// </summary>
        public static Guid CLSID_BidiRequest = new Guid("B9162A23-45F9-47cc-80F5-FE0FE9B9E1A2");
        public static Guid CLSID_BidiSpl = new Guid("2A614240-A4C5-4c33-BD87-1BC709331639");
        public static Guid CLSID_BidiRequestContainer = new Guid("FC5B8A24-DB05-4a01-8388-22EDF6C2BBBA");
    }
    public class BidiPacket
    {
        private string PrinterName { get; set; }

        private IBidiRequestContainer Container { get; set; }
        
        /// <summary>
        /// The COM types are resolved once, when the class is first used, and shared by every
        /// packet.
        /// </summary>
        private static readonly  Type _typeBidiSpl = Type.GetTypeFromCLSID(BidiSplConstants.CLSID_BidiSpl);
        private static readonly Type _typeBidiRequestContainer = Type.GetTypeFromCLSID(BidiSplConstants.CLSID_BidiRequestContainer);

        public BidiPacket(string printerName)
        {
            PrinterName = printerName;
            // Each packet owns its own container, and every queued request is sent together on
            // each Execute.
            Container = Activator.CreateInstance(_typeBidiRequestContainer) as IBidiRequestContainer;
        }

        public void Execute()
        {
            Execute(BidiAction.Get);
        }
            
        /// <summary>
        /// Sends all queued requests to the printer using the given bidi action.
        /// </summary>
        /// <param name="action"></param>
        internal void Execute(BidiAction action)
        {
            // A new spooler object is created and bound for each Execute call. A failure in
            // BindDevice happens before the try, so no unbind is attempted.
            IBidiSpl iBidiSpl = Activator.CreateInstance(_typeBidiSpl) as IBidiSpl;
            iBidiSpl.BindDevice(PrinterName, BidiSplConstants.BIDI_ACCESS_USER);

            try
            {
                // Actions other than Get and Set send nothing but still bind and unbind.
                if (action == BidiAction.Get)
                    iBidiSpl.MultiSendRecv("Get", Container);
                else if (action == BidiAction.Set)
                    iBidiSpl.MultiSendRecv("Set", Container);
            }
            catch (Exception e)
            {
                PrintEngine.Logging.ProxyLogger.Instance.Debug(e);
                var nullReferenceEx = e as NullReferenceException;
                if (nullReferenceEx == null)
                {
                    var comException = e as COMException;
                    if (comException == null)
                        throw;
                    // A COMException is swallowed only when its error code matches this exact
                    // value; any other code propagates.
                    if (comException.ErrorCode != -2147024896)
                        throw;
                }
            }
            finally
            {
                // Unbinding runs whether the send succeeds, is swallowed, or rethrows.
                iBidiSpl.UnbindDevice();
            }
        }

        internal void QueueRequest(IBidiRequest iBidiRequest)
        {
            Container.AddRequest(iBidiRequest);
        }
    } //end BidiPacket related items...
} //end PrinterServices_
