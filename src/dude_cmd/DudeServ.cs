/*
 * Reads a script file, connects a CFD_DUDE instance over TCP/IP or RS232, and runs the script
 * through it. Main parses the arguments and calls Init, which loads the script, subscribes to the
 * error event, sets the language and connects; ExecuteScript then sends the stored script.
 * Failures print a message and end the process, using the device's error code where one exists, so
 * no method hands an error back to its caller.
 */
using System;
using System.IO;
using CommandLine;
using dude;

namespace dude_cmd
{
    class DudeServ
    {
        private CFD_DUDE serv;
        /// <summary>
        /// Status of the latest device call: zero is success, and any other value also becomes the
        /// process exit code.
        /// </summary>
        private int error_code;

        /// <summary>
        /// Whole input file text, loaded in Init and sent unchanged by ExecuteScript.
        /// </summary>
        private string script;

        private enum ConType
        {
            RS232,
            TCPIP
        }
        private enum LangType
        {
            ENG,
            ROU
        }

        /// <summary>
        /// Prints the reported message and code, then exits with that code, so execution does not
        /// continue past this handler.
        /// </summary>
        private void Serv_OnError(int error_Code, ref string error_Message)
        {
            Console.WriteLine(string.Format("{0} ({1})", error_Message, error_Code));

            System.Environment.Exit(error_Code);
        }

        public void Init(DudeOptions opt)
        {
            // Read before the device object is created, so a missing input file throws before any
            // connection attempt.
            script = File.ReadAllText(opt.inputPath);
            serv = new CFD_DUDE();
            // Subscribed before any configuration call so errors raised during setup reach the
            // handler.
            serv.OnError += Serv_OnError;
            // On failure TryParse sets lang to ENG, the enum's zero value, so a null or unknown
            // language falls back to English.
            Enum.TryParse(opt.language, true, out LangType lang);
            SetLanguage(lang);

            if (opt.isTCP)
            {
                // -1 is the option default, so it means the port was not given; for example, --tcp
                // with --tcp-ip but no --tcp-port exits with code -1.
                if (string.IsNullOrEmpty(opt.tcpIP) || opt.tcpPort == -1)
                {
                    Console.WriteLine("Missing parameters for TCP connection!");
                    System.Environment.Exit(-1);
                }
                Start_TCPIP_Connection(opt.tcpIP, opt.tcpPort);
                // Returning here means TCP wins when both --tcp and --rs232 are given.
                return;
            }

            // With neither flag set, Init opens no connection at all.
            if (opt.isRS232)
            {
                if (opt.rs232Port == -1 || opt.rs232Baud == -1)
                {
                    Console.WriteLine("Missing parameters for RS232 connection!");
                    System.Environment.Exit(-1);
                }
                Start_RS232_Connection(opt.rs232Port, opt.rs232Baud);
            }
        }

        private void Stop_Connection()
        {
            // Start methods call this first, so a second start closes the earlier connection; it
            // does nothing when no device object exists or it is not connected.
            if (serv == null) return;

            if (!serv.connected_ToDevice) return;

            error_code = serv.close_Connection();

            if (error_code != 0)
            {
                Console.WriteLine(string.Format("{0} ({1})", serv.lastError_Message, serv.lastError_Code));
                System.Environment.Exit(error_code);
            }
        }

        private void Start_RS232_Connection(int port, int baud)
        {
            Stop_Connection();

            //Set transfer type to RS232
            error_code = serv.set_TransportType(TTransportProtocol.ctc_RS232);
            // Each step must succeed before the next; both Start methods keep the order transport
            // type, then parameters, then open.
            if (error_code != 0)
            {
                Console.WriteLine(string.Format("{0} ({1})", serv.lastError_Message, serv.lastError_Code));
                System.Environment.Exit(error_code);
            }

            //Set port and baud for RS232
            error_code = serv.set_RS232(port, baud);
            if (error_code != 0)
            {
                Console.WriteLine(string.Format("{0} ({1})", serv.lastError_Message, serv.lastError_Code));
                System.Environment.Exit(error_code);
            }

            //Open connection
            error_code = serv.open_Connection();
            if (error_code != 0)
            {
                Console.WriteLine(string.Format("{0} ({1})", serv.lastError_Message, serv.lastError_Code));
                System.Environment.Exit(error_code);
            }

        }

        /// <summary>
        /// The port is cast to ushort when passed on, so out-of-range values wrap; for example,
        /// 70000 becomes 4464.
        /// </summary>
        private void Start_TCPIP_Connection(string ip, int port)
        {
            Stop_Connection();
            //Set transfer type to TCPIP
            error_code = serv.set_TransportType(TTransportProtocol.ctc_TCPIP);
            if (error_code != 0)
            {
                Console.WriteLine(string.Format("{0} ({1})", serv.lastError_Message, serv.lastError_Code));
                System.Environment.Exit(error_code);
            }

            //Set IP and port for TCPIP
            error_code = serv.set_TCPIP(ip, (ushort)port);
            if (error_code != 0)
            {
                Console.WriteLine(string.Format("{0} ({1})", serv.lastError_Message, serv.lastError_Code));
                System.Environment.Exit(error_code);
            }

            //Open connection
            error_code = serv.open_Connection();
            if (error_code != 0)
            {
                Console.WriteLine(string.Format("{0} ({1})", serv.lastError_Message, serv.lastError_Code));
                System.Environment.Exit(error_code);
            }

        }

        /// <summary>
        /// Both LangType members are mapped, so the switch needs no default branch.
        /// </summary>
        private void SetLanguage(LangType lang = LangType.ENG)
        {
            switch (lang)
            {
                case LangType.ENG:
                    serv.language = TDudeLanguage.English;
                    break;
                case LangType.ROU:
                    serv.language = TDudeLanguage.Romanian;
                    break;
            }
        }

        public void ExecuteScript()
        {
            // ExecuteScript relies on Init having set serv and script.
            error_code = serv.execute_Script_V1(TScriptType.DS, script);
            if (error_code != 0)
            {
                Console.WriteLine(string.Format("{0} ({1})", serv.lastError_Message, serv.lastError_Code));
                System.Environment.Exit(error_code);
            }
        }
        static void Main(string[] args)
        {

            DudeServ dserv = new DudeServ();

            // WithParsed runs Init only when parsing succeeds; otherwise the default parser prints
            // its errors and the result is NotParsed.
            var results = Parser.Default.ParseArguments<DudeOptions>(args).WithParsed(options =>
            {
                dserv.Init(options);
            });


            // Exiting here stops ExecuteScript from running with serv never created.
            if (results.Tag == ParserResultType.NotParsed)
            {
                System.Environment.Exit(-1);
            }

            dserv.ExecuteScript();
        }
    }
}
