/*
 * Wraps single bidi schema requests as command objects that are used in two steps around a
 * BidiPacket. QueueRequest creates a bidi request COM object from
 * SyranexBidiHelper._typeBidiRequest, sets its schema and, for reads and writes, its input bytes,
 * then adds it to the packet. After the packet has executed, Finalize reads output item 0 from the
 * same stored request and turns it into a typed result. Finalize therefore depends on QueueRequest
 * having run first on the same instance, and calling QueueRequest again replaces the stored
 * request. Output buffers are copied into managed arrays before they are freed with FreeCoTaskMem.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Permissions;
using System.Text;
using System.Runtime.InteropServices;


namespace PrintEngine.PrinterServices
{
    /// <summary>
    /// Pairs a bidi action with a schema name.
    /// </summary>
    internal struct BidiCommand
    {
        internal BidiAction Action { get; set; }
        internal string SchemaName { get; set; }
    }

    public class ClosePortCommand
    {
        private IBidiRequest _iBidiRequest;

        public void QueueRequest(BidiPacket packet)
        {
            if (packet == null) throw new ArgumentNullException("packet");
            _iBidiRequest = Activator.CreateInstance(SyranexBidiHelper._typeBidiRequest) as IBidiRequest;
            _iBidiRequest.SetSchema(SyranexBidiHelper.CLOSE_PORT.SchemaName);
            packet.QueueRequest(_iBidiRequest);
        }

        /// <summary>
        /// Reports success without reading the request's result or output data.
        /// </summary>
        public bool Finalize()
        {
            return true;
        }
    }

    public class GetDriverBidiVersionCommand
    {
        private IBidiRequest _iBidiRequest;

        public GetDriverBidiVersionCommand()
        {
        }

        public void QueueRequest(BidiPacket packet)
        {
            if (packet == null) throw new ArgumentNullException("packet");
            _iBidiRequest = Activator.CreateInstance(SyranexBidiHelper._typeBidiRequest) as IBidiRequest;
            _iBidiRequest.SetSchema(SyranexBidiHelper.BIDI_VERSION.SchemaName);
            packet.QueueRequest(_iBidiRequest);
        }

        [System.Security.SecurityCritical] // auto-generated_required
        public int Finalize()
        {
            string szOutSchemaName;
            int dataType;
            IntPtr pData;
            int dataSize = 0;

            // Output item 0 supplies the schema name, the data type, and a native buffer with its
            // size; this method copies the buffer and then frees it.
            _iBidiRequest.GetOutputData(0, out szOutSchemaName, out dataType, out pData, out dataSize);

            if (szOutSchemaName.Length != 0)
            {
                IntPtr ptrSchemaName = Marshal.StringToHGlobalUni(szOutSchemaName);
                Marshal.FreeHGlobal(ptrSchemaName);
            }

            // Stays -1 when the printer returns no data. Otherwise the first four bytes are read
            // as an Int32 in machine byte order, so 02 00 00 00 gives 2 on a little-endian
            // machine.
            int version = -1;
            if (dataSize != 0)
            {
                Byte[] managedArray = new Byte[dataSize];
                Marshal.Copy(pData, managedArray, 0, dataSize);
                version = BitConverter.ToInt32(managedArray, 0);
                Marshal.FreeCoTaskMem(pData);
            }
            return version;
        }
    }

    public class OpenPortCommand
    {
        private IBidiRequest _iBidiRequest;

        /// <summary>
        /// Remains false unless Finalize succeeds and receives a non-zero value.
        /// </summary>
        public bool BidiOpenedPort { get; private set; }

        public void QueueRequest(BidiPacket packet)
        {
            if (packet == null) throw new ArgumentNullException("packet");
            _iBidiRequest = Activator.CreateInstance(SyranexBidiHelper._typeBidiRequest) as IBidiRequest;
            _iBidiRequest.SetSchema(SyranexBidiHelper.OPEN_PORT.SchemaName);
            packet.QueueRequest(_iBidiRequest);
        }

        [System.Security.SecurityCritical] // auto-generated_required
        public bool Finalize()
        {
            string szOutSchemaName;
            int dataType;
            IntPtr pData;
            int dataSize = 0;

            // A non-zero result code ends the method with false before the output is read, leaving
            // BidiOpenedPort unchanged.
            int hr = _iBidiRequest.GetResult();
            if (hr != 0) return false;
            _iBidiRequest.GetOutputData(0, out szOutSchemaName, out dataType, out pData, out dataSize);

            if (szOutSchemaName.Length != 0)
            {
                IntPtr ptrSchemaName = Marshal.StringToHGlobalUni(szOutSchemaName);
                Marshal.FreeHGlobal(ptrSchemaName);
            }
            
            if (dataSize != 0)
            {
                Byte[] managedArray = new Byte[dataSize];
                Marshal.Copy(pData, managedArray, 0, dataSize);
                Int32 bittyThing = BitConverter.ToInt32(managedArray, 0);

                 // Any non-zero four-byte value counts as opened; for example, 01 00 00 00 gives
                 // true.
                 BidiOpenedPort = bittyThing != 0;

                Marshal.FreeCoTaskMem(pData);
            }
            // Returns true even when no data came back, in which case BidiOpenedPort keeps its
            // earlier value.
            return true;
        }
    }

    public class ReadDataCommand
    {
        private IBidiRequest _iBidiRequest;
        private int _bytesToRead;

        /// <summary>
        /// A negative count is accepted here and only rejected when QueueRequest is called.
        /// </summary>
        public ReadDataCommand(int bytesToRead)
        {
            _bytesToRead = bytesToRead;
        }

        [System.Security.SecurityCritical] // auto-generated_required

        public void QueueRequest(BidiPacket packet)
        {
            if(_bytesToRead < 0)
            {
                throw new InvalidOperationException();
            }
            
            if (packet == null) throw new ArgumentNullException("packet");
            _iBidiRequest = Activator.CreateInstance(SyranexBidiHelper._typeBidiRequest) as IBidiRequest;
            _iBidiRequest.SetSchema(SyranexBidiHelper.READ_DATA.SchemaName);

            // The count is cast to uint and encoded as four bytes, so 512 becomes 00 02 00 00 on a
            // little-endian machine.
            byte[] bytesToRead = BitConverter.GetBytes((uint)_bytesToRead);

            // The request takes its input through a native pointer, so the bytes are copied into
            // CoTaskMem first.
            IntPtr unmanagedPointer = Marshal.AllocCoTaskMem(bytesToRead.Length);
            Marshal.Copy(bytesToRead, 0, unmanagedPointer, bytesToRead.Length);
            
            //BIDI_DATA
            //cbData = 4 
            //pData =  (Optional First Data Chunk at least specify what we want back)
            //DataType = 7
            _iBidiRequest.SetInputData(7, unmanagedPointer, bytesToRead.Length);
            packet.QueueRequest(_iBidiRequest);
        }

        [System.Security.SecurityCritical] // auto-generated_required
        public byte[] Finalize()
        {
            string szOutSchemaName;
            int dataType;
            IntPtr pData;
            int dataSize = 0;

            _iBidiRequest.GetOutputData(0, out szOutSchemaName, out dataType, out pData, out dataSize);

            if (szOutSchemaName.Length != 0)
            {
                IntPtr ptrSchemaName = Marshal.StringToHGlobalUni(szOutSchemaName);
                Marshal.FreeHGlobal(ptrSchemaName);
            }

            // Returns an empty array rather than null when the printer sends no data.
            Byte[] dataAsString = new Byte[0];
            if (dataSize != 0)
            {
                dataAsString = new Byte[dataSize];
                Marshal.Copy(pData, dataAsString, 0, dataSize);
                Marshal.FreeCoTaskMem(pData);
            }
            return dataAsString;
        }

    }

    /// <summary>
    /// Reads data until a signal occurs; the request input carries a size limit and, optionally,
    /// the signal bytes.
    /// </summary>
    public class ReadMultipleDataCommand
    {
        private IBidiRequest _iBidiRequest;
        private int _maxBytesToRead;
        private byte[] _signals;
  
        /// <summary>
        /// A negative maxBytesToRead is rejected only in QueueRequest. A null signals array sends
        /// just the size limit.
        /// </summary>
        public ReadMultipleDataCommand(int maxBytesToRead, byte[] signals)
        {
            _maxBytesToRead = maxBytesToRead;
            _signals = signals;
        }

        [System.Security.SecurityCritical] // auto-generated_required
        public void QueueRequest(BidiPacket packet)
        {
            if (_maxBytesToRead < 0)
            {
                throw new InvalidOperationException();
            }

            if (packet == null) throw new ArgumentNullException("packet");
            _iBidiRequest = Activator.CreateInstance(SyranexBidiHelper._typeBidiRequest) as IBidiRequest;
            _iBidiRequest.SetSchema(SyranexBidiHelper.READ_ALL_MULTIPLE_DATA_TILL_SIGNAL.SchemaName);

            //'Normal' Case.  needs signals
            byte[] firstDWord = BitConverter.GetBytes(_maxBytesToRead);
            // The buffer layout is the Int32 limit, then the Int32 signal count, then the signal
            // bytes. A limit of 1024 with two signal bytes gives 4 + 4 + 2 = 10 bytes, and without
            // signals it is only 4 bytes.
            int sizeOfBuffer = 4;
            if (_signals != null)
            {
                sizeOfBuffer += 4;
                sizeOfBuffer += _signals.Length;
            }
            byte[] input = new byte[sizeOfBuffer];

            Array.Copy(firstDWord, input, firstDWord.Length);

            if (_signals != null)
            {
                byte[] secondDWord = BitConverter.GetBytes(_signals.Length);
                Array.Copy(secondDWord, 0, input, 4, secondDWord.Length);
                Array.Copy(_signals, 0, input, 8, _signals.Length);
            }

            IntPtr unmanagedPointer = Marshal.AllocCoTaskMem(input.Length);
            Marshal.Copy(input, 0, unmanagedPointer, input.Length);

            //BIDI_DATA
            //cbData = size of input buffer
            //pData =  (Optional First Data Chunk at least specify what we want back)
            //DataType = 7
            _iBidiRequest.SetInputData(7, unmanagedPointer, input.Length);
            packet.QueueRequest(_iBidiRequest);
        }

        [System.Security.SecurityCritical] // auto-generated_required
        public Collection<byte[]> Finalize()
        {
            string szOutSchemaName;
            int dataType;
            IntPtr pData;
            int dataSize = 0;

            _iBidiRequest.GetOutputData(0, out szOutSchemaName, out dataType, out pData, out dataSize);

            if (szOutSchemaName.Length != 0)
            {
                IntPtr ptrSchemaName = Marshal.StringToHGlobalUni(szOutSchemaName);
                Marshal.FreeHGlobal(ptrSchemaName);
            }

            Byte[] dataAsStringArray = null;
            if (dataSize != 0)
            {
                dataAsStringArray = new Byte[dataSize];
                Marshal.Copy(pData, dataAsStringArray, 0, dataSize);
                Marshal.FreeCoTaskMem(pData);
            }

            Collection<Byte[]> dataAsByteArray = new Collection<byte[]>();

            // The reply is parsed as a run of length-prefixed chunks, each a four-byte Int32
            // length followed by that many bytes. With no data, or fewer than four bytes, an empty
            // collection is returned.
            if ((dataAsStringArray != null) && (dataAsStringArray.Length >= 4))
            {
                List<Byte> dataArray = new List<Byte>(dataAsStringArray);

                // The loop runs only while more than four bytes remain, so a tail of four bytes or
                // fewer is left unparsed.
                while (dataArray.Count > 4)
                {
                    byte[] dwordSize = new byte[4];
                    dataArray.CopyTo(0, dwordSize, 0, 4);

                    dataArray.RemoveRange(0, 4);

                    // For example, 03 00 00 00 41 42 43 yields one three-byte chunk and empties
                    // the list.
                    Int32 arrayLength = BitConverter.ToInt32(dwordSize, 0);
                    byte[] args = new byte[arrayLength];
                    dataArray.CopyTo(0, args, 0, arrayLength);

                    dataArray.RemoveRange(0, arrayLength);

                    dataAsByteArray.Add(args);
                }
            }

            return dataAsByteArray;
        }
    }

    /// <summary>
    /// Sends no input data; its Finalize returns the raw reply, or an empty array when there is
    /// none.
    /// </summary>
    public class ReadSizeThenDataCommand
    {
        private IBidiRequest _iBidiRequest;

        public ReadSizeThenDataCommand()
        {
        }
        public void QueueRequest(BidiPacket packet)
        {
            if (packet == null) throw new ArgumentNullException("packet");
            _iBidiRequest = Activator.CreateInstance(SyranexBidiHelper._typeBidiRequest) as IBidiRequest;
            _iBidiRequest.SetSchema(SyranexBidiHelper.READ_SIZE_THEN_DATA.SchemaName);
            packet.QueueRequest(_iBidiRequest);
        }

        [System.Security.SecurityCritical] // auto-generated_required
        public byte[] Finalize()
        {
            string szOutSchemaName;
            int dataType;
            IntPtr pData;
            int dataSize = 0;

            _iBidiRequest.GetOutputData(0, out szOutSchemaName, out dataType, out pData, out dataSize);

            if (szOutSchemaName.Length != 0)
            {
                IntPtr ptrSchemaName = Marshal.StringToHGlobalUni(szOutSchemaName);
                Marshal.FreeHGlobal(ptrSchemaName);
            }

            Byte[] dataAsString = new Byte[0];
            if (dataSize != 0)
            {
                dataAsString = new Byte[dataSize];
                Marshal.Copy(pData, dataAsString, 0, dataSize);
                Marshal.FreeCoTaskMem(pData);
            }
            return dataAsString;
        }
    }

    public class WriteDataCommand
    {
        private IBidiRequest _iBidiRequest;
        private byte[] _dataToWrite;

        /// <summary>
        /// Null or empty data is accepted here but rejected when QueueRequest is called.
        /// </summary>
        public WriteDataCommand(byte[] dataToWrite)
        {
            _dataToWrite = dataToWrite;
        }

        [System.Security.SecurityCritical] // auto-generated_required
        public void QueueRequest(BidiPacket packet)
        {
            if (packet == null) throw new ArgumentNullException("packet");
            if ((_dataToWrite == null) || (_dataToWrite.Length == 0))
            {
                throw new InvalidOperationException();
            }

            _iBidiRequest = Activator.CreateInstance(SyranexBidiHelper._typeBidiRequest) as IBidiRequest;
            _iBidiRequest.SetSchema(SyranexBidiHelper.WRITE_DATA.SchemaName);

            IntPtr unmanagedPointer = Marshal.AllocCoTaskMem(_dataToWrite.Length);
            Marshal.Copy(_dataToWrite, 0, unmanagedPointer, _dataToWrite.Length);

            //BIDI_DATA
            //cbData = length of data to write
            //pData =  (Optional First Data Chunk at least specify what we want back)
            //DataType = 7
            _iBidiRequest.SetInputData(7, unmanagedPointer, _dataToWrite.Length);
            packet.QueueRequest(_iBidiRequest);
        }

        [System.Security.SecurityCritical] // auto-generated_required
        public bool Finalize()
        {
            string szOutSchemaName;
            int dataType;
            IntPtr pData;
            int dataSize = 0;

            _iBidiRequest.GetOutputData(0, out szOutSchemaName, out dataType, out pData, out dataSize);

            if (szOutSchemaName.Length != 0)
            {
                IntPtr ptrSchemaName = Marshal.StringToHGlobalUni(szOutSchemaName);
                Marshal.FreeHGlobal(ptrSchemaName);
            }

            // Stays -1 when the printer reports nothing, which makes the comparison below false.
            int dataWritten = -1;
            if (dataSize != 0)
            {
                Byte[] managedArray = new Byte[dataSize];
                Marshal.Copy(pData, managedArray, 0, dataSize);
                dataWritten = BitConverter.ToInt32(managedArray, 0);
                Marshal.FreeCoTaskMem(pData);
            }
            // Succeeds only when the reported byte count equals the data length; for example, 10
            // bytes queued and 10 reported gives true.
            return (dataWritten == _dataToWrite.Length);
        }
    }
} //end PrintEngine_.PrinterServices
