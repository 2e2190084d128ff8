// Stand-in for the printer driver's COM class dude.CFD_DUDE: there is no COM and no printer here.
// It opens the chosen link (a TCP connection, or the serial port "COM<port>") and writes the
// script to it; errors come back as a return code, lastError_Code/lastError_Message and OnError.
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;

namespace dude
{
    public class CFD_DUDE
    {
        private TTransportProtocol transport;
        private string tcp_IP;
        private ushort tcp_Port;
        private int rs232_Port;
        private int rs232_Baud;
        private Stream link;

        public TDudeLanguage language { get; set; }
        public bool connected_ToDevice { get { return link != null; } }
        public int lastError_Code { get; private set; }
        public string lastError_Message { get; private set; }
        public event ICFD_DUDEEvents_OnErrorEventHandler OnError;

        public int set_TransportType(TTransportProtocol type)
        {
            transport = type;
            return 0;
        }

        public int set_RS232(int port, int baud)
        {
            rs232_Port = port;
            rs232_Baud = baud;
            return 0;
        }

        public int set_TCPIP(string ip, ushort port)
        {
            tcp_IP = ip;
            tcp_Port = port;
            return 0;
        }

        public int open_Connection()
        {
            try
            {
                if (transport == TTransportProtocol.ctc_TCPIP)
                {
                    TcpClient client = new TcpClient(tcp_IP, tcp_Port);
                    link = client.GetStream();
                }
                else
                {
                    SerialPort port = new SerialPort("COM" + rs232_Port, rs232_Baud);
                    port.Open();
                    link = port.BaseStream;
                }
                return 0;
            }
            catch (Exception e)
            {
                return Error(1, "Cannot open the connection: " + e.Message, "Conexiunea nu poate fi deschisa: " + e.Message);
            }
        }

        public int close_Connection()
        {
            link.Dispose();
            link = null;
            return 0;
        }

        public int execute_Script_V1(TScriptType type, string script)
        {
            if (link == null)
            {
                return Error(2, "Not connected to the device", "Nu exista conexiune cu dispozitivul");
            }
            byte[] data = Encoding.UTF8.GetBytes(script);
            link.Write(data, 0, data.Length);
            link.Flush();
            return 0;
        }

        private int Error(int code, string english, string romanian)
        {
            string message = language == TDudeLanguage.Romanian ? romanian : english;
            lastError_Code = code;
            lastError_Message = message;
            if (OnError != null) OnError(code, ref message);
            return code;
        }
    }
}
