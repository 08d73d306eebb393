/*
 * Opens the named serial port with default SerialPort settings and feeds its base stream into the
 * shared read loop; cleanup closes the base stream and then the port itself.
 */
using System.IO.Ports;

namespace SylaRa.Xmf.MainLib.Measurement.DeviceManagement.Serial.Streams
{
    public class SerialPortStream : BaseStreamHandler
    {
        private readonly string _port;
        private readonly int _baudrate;
        private SerialPort _serialPort;

        public SerialPortStream(string port)
        {
            _port = port;
        }

        protected override void DoStart()
        {
            _serialPort = new SerialPort(_port);
            _serialPort.Open();
            DoStart(_serialPort.BaseStream);
        }

        protected override void DoCleanup()
        {
            base.DoCleanup();
            _serialPort.Close();
        }
    }
}
