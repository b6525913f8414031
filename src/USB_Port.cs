/*
 * Holds one entry of the port list: the name assigned to SerialPort.PortName, a display string,
 * and a port number and baud rate that the numeric constructors fill, with 57600 as the default.
 */
namespace RenveRel._2
{
    public class USB_Port
    {
        public int USB_PortNumber { get; set; }
        public int USB_BaudRate { get; set; }
        public string USB_PortName { get; set; }
        public string USB_ShowName { get; set; }

        public USB_Port(int _PortNumber, int _Baudrate)
        {
            USB_PortNumber = _PortNumber;
            USB_BaudRate = _Baudrate;
        }

        public USB_Port(int _PortNumber)
        {
            USB_PortNumber = _PortNumber;
            USB_BaudRate = 57600;
        }

        public USB_Port(string _PortName, string _ShowName)
        {
            USB_PortName = _PortName;
            USB_ShowName = _ShowName;
            USB_BaudRate = 57600;
        }

    }
}
