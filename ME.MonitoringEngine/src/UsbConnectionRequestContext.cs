/*
 * Holds the parameters of a request to connect to a USB device, set once in the constructor and
 * only read afterward, and renders them as one readable line through ConnectionParametersString.
 * Client and request identity go to the base ConnectionRequestContext, while serial number, port,
 * vendor and product IDs and the two printer-kind flags stay here.
 */
using ME.MonitoringEngineShared;
using System;

namespace ME.MonitoringEngine
{
    public class UsbConnectionRequestContext : ConnectionRequestContext
    {
	    public UsbConnectionRequestContext(AppDomainClientIdentifier appDomainClientId,
                                               AppDomainClientContext appDomainClientState,
                                               ConnectionIdentifier connectionRequestId,
                                               string serialNumber,                                          
                                               string port,
                                               UInt32 vid, UInt32 pid,
                                               Boolean isPiclLitePrinter,
                                               Boolean isBcsUsbPrinter,
                                               Boolean subscribeAllProperties,
                                               Boolean getAllProperties)
            : base(appDomainClientId, appDomainClientState, connectionRequestId)
        {		    
		    
		    this.SerialNumber = serialNumber;            
		    this.Port = port;
            this.VID = vid;
			this.PID = pid;
            this.IsPiclLitePrinter = isPiclLitePrinter;
			this.IsBcsUsbPrinter = isBcsUsbPrinter;
            this.SubscribeAllProperties = subscribeAllProperties;
            this.GetAllProperties = getAllProperties;
        }

	    public String SerialNumber
        {
        	get;
        	private set;
        }

		public String Port
        {
        	get;
        	private set;
        }

		public UInt32 VID
        {
        	get;
        	private set;
        }

		public UInt32 PID
        {
        	get;
        	private set;
        }

		public Boolean IsPiclLitePrinter
        {
        	get;
        	private set;
        }

		public Boolean IsBcsUsbPrinter
        {
        	get;
        	private set;
        }

        /// <summary>
        /// Builds the text anew on each read from the current property values.
        /// </summary>
        public override String ConnectionParametersString
        {
        	get
        	{
                // Both IDs are padded to at least four hex digits, VID in lower case and PID in
                // upper case, so 1234 becomes "04d2" and "04D2"; values above 0xFFFF print more
                // digits.
                String vid = VID.ToString("x4");
				String pid = PID.ToString("X4");
                String sn = String.IsNullOrWhiteSpace(this.SerialNumber) ? "<none>" : this.SerialNumber;
                String prt = String.IsNullOrWhiteSpace(this.Port) ? "<none>" : this.Port;
                // Boolean.ToString gives "True" or "False".
                String isBixolon = IsPiclLitePrinter.ToString();
                String isBcsUsb = IsBcsUsbPrinter.ToString();

        	    return "vid = " + vid + ", pid = " + pid + ", serialNumber = " + sn + ", port = " + prt + 
				       ", isPiclLitePrinter = " + isBixolon + ", isBcsUsbPrinter = " + isBcsUsb;				
        	}
        }
    }
}
