/*
 * Adds an event-driven receive path to the serial transceiver. Open attaches a DataReceived
 * handler only after the base open succeeds, and Close detaches it before the base close. Each
 * event reads whatever bytes are waiting and passes them on through FireBytesReceived.
 */
using System.IO.Ports;
using NLog;
using JalveLor.Interfaces;

namespace JalveLor.SerialComWrapper
{
    public class EventTransceiver: Transceiver
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The constructor only forwards its settings to the base, with the final base argument
        /// fixed to true.
        /// </summary>
        public EventTransceiver(int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsEnable, byte[] detectSerialPortMessage,IComPortEnumerator comPortEnumerator=null):base(baudRate, parity, dataBits, stopBits, rtsEnable, detectSerialPortMessage, comPortEnumerator,  true)
        {
            
        }

        public override bool Open()
        {
            // Detaching first means that a second Open without a Close still leaves only one
            // handler, so each event is not read twice.
            SerialPort.DataReceived -= SerialPortOnDataReceived;
            bool result = base.Open();
            if(result)
            {
                _logger.Trace("Listening to SerialPort events");
                SerialPort.DataReceived += SerialPortOnDataReceived;
            }
            return result;
        }

        public override void Close()
        {
            _logger.Trace("Stopping handler for SerialPort events");
            SerialPort.DataReceived -= SerialPortOnDataReceived;
            base.Close();
        }

        /// <summary>
        /// Overridden to do nothing; received data arrive only through the DataReceived handler.
        /// </summary>
        protected override void ResetReadThread()
        {
            ;
        }

        private void SerialPortOnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort serialPort = (SerialPort)sender;
            // BytesToRead may be zero, which gives an empty array that is still passed to
            // FireBytesReceived.
            int toRead = serialPort.BytesToRead;
            byte[] bufferRead = new byte[toRead];
            serialPort.Read(bufferRead, 0, toRead);
            FireBytesReceived(bufferRead);
        }
    }
}
