using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using SyraTro.SyraTroScreen.EventArguments;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Reads scanner input on a background thread and raises BarcodeReceivedEvent per code
    /// ended by a carriage return.
    /// </summary>
    public class BarcodeReader
    {
        public BarcodeReader(
            string port,
            int baud,
            Parity parity,
            int dataBits,
            StopBits stopBits,
            Handshake handshake
            )
        {
            _serialPort = new SerialPort();

            _serialPort.PortName = port;
            _serialPort.BaudRate = baud;
            _serialPort.Parity = parity;
            _serialPort.DataBits = dataBits;
            _serialPort.StopBits = stopBits;
            _serialPort.Handshake = handshake;
            // Read timeout in milliseconds; a timed-out read is caught in the polling loop and
            // retried.
            _serialPort.ReadTimeout = 56;
        }

        public event EventHandler<BarcodeReceivedEventArgs> BarcodeReceivedEvent;

        // received text not yet ended by a carriage return
        private string _received = "";

        public bool IsOpen
        {
            get => _serialPort?.IsOpen ?? false;
        }

        private void ReadSerial()
        {
            while (!_terminateThread)
            {
                try
                {
                    int bytes = _serialPort.BytesToRead;

                    // create a byte array to hold the awaiting data
                    byte[] comBuffer = new byte[bytes];
                    // BytesToRead can be zero; Read then returns 0 without blocking, so count is 0
                    // and no event is raised for an empty poll.
                    int count = _serialPort.Read(comBuffer, 0, bytes);

                    if (count > 0)
                    {
                        // Input is collected until a carriage return ends a code, so a scan split
                        // across two polls still arrives as one event, ending with its '\r' as the
                        // handlers expect. Handlers run on the read thread, not the UI thread.
                        _received += Encoding.UTF8.GetString(comBuffer, 0, count);
                        int end;
                        while ((end = _received.IndexOf('\r')) >= 0)
                        {
                            BarcodeReceivedEvent?.Invoke(this, new BarcodeReceivedEventArgs(_received.Substring(0, end + 1)));
                            _received = _received.Substring(end + 1).TrimStart('\n');
                        }
                    }

                    // Sleeps only after a successful read; a TimeoutException skips this pause and
                    // polls again at once.
                    Thread.Sleep(50);

                }
                catch (TimeoutException)
                {
                    // swallow exception, no bytes to read.
                }
                catch (InvalidOperationException)
                {
                    // port was closed while polling; stop reading.
                    break;
                }
            }
        }


        public bool Open()
        {
            try
            {
                if (_serialPort != null)
                {
                    if (_serialPort.IsOpen)
                    {
                        return true;
                    }
                    _serialPort.Open();
                    // Cleared before the thread starts so the loop runs after a Close and reopen.
                    _terminateThread = false;
                    _readThread = new Thread(ReadSerial);
                    _readThread.Start();
                    return true;
                }
                return false;

            }
            catch
            {
                // After a failed open the port is dropped, so later Open calls return false and
                // the setters do nothing until a new reader is built.
                _serialPort = null;
                return false;
            }
        }

        #region properties
        /// <summary>
        /// Port number to connect to
        /// </summary>
        public string PortName
        {
            // Getters fall back to empty or default values once the port has been dropped after a
            // failed open.
            get => _serialPort?.PortName ?? string.Empty;
            set
            {
                if (_serialPort != null)
                {
                    _serialPort.PortName = value;
                }
            }
        }
        /// <summary>
        /// Bits per second ex 9600 1.2k 19.2 28.6 38.8 etc..
        /// </summary>
        public int BaudRate
        {
            get => _serialPort?.BaudRate ?? 0;
            set
            {
                if (_serialPort != null)
                {
                    _serialPort.BaudRate = value;
                }
            }
        }
        /// <summary>
        /// Parity Of data
        /// </summary>
        public Parity Parity
        {
            get => _serialPort?.Parity ?? Parity.None;
            set
            {
                if (_serialPort != null)
                {
                    _serialPort.Parity = value;
                }
            }
        }
        /// <summary>
        /// Data bit length 7 or (8)
        /// </summary>
        public int DataBits
        {
            set
            {
                if (_serialPort != null)
                {
                    _serialPort.DataBits = value;
                }
            }
            get => _serialPort?.DataBits ?? 0;
        }
        /// <summary>
        /// No stop bits one and a half.. 1 (2)
        /// </summary>
        public StopBits StopBits
        {
            get => _serialPort?.StopBits ?? StopBits.None;
            set
            {
                if (_serialPort != null)
                {
                    _serialPort.StopBits = value;
                }
            }
        }
        /// <summary>
        /// Used to handle handshake None!!!
        /// </summary>
        public Handshake Handshake
        {
            get => _serialPort?.Handshake ?? Handshake.None;
            set
            {
                if (_serialPort != null)
                {
                    _serialPort.Handshake = value;
                }
            }
        }
        #endregion

        #region Methods
        public void Close()
        {
            try
            {
                // Set before closing the port so the loop stops polling; any exception from Close
                // or Abort is ignored.
                _terminateThread = true;
                if (_serialPort != null)
                {
                    _serialPort.Close();
                }
                // Throws if Open never started a thread; the empty catch absorbs it.
                _readThread.Abort();
            }
            catch
            {

            }

        }

        #endregion
        #region internal variables

        private bool _terminateThread;
        private SerialPort _serialPort;

        private Thread _readThread;

        #endregion
    }
}
