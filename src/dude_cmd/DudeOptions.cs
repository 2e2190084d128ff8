/*
 * Command-line options read by CommandLineParser; the -1 defaults mark numeric settings as not
 * given, and DudeServ.Init checks for them before connecting.
 */
using CommandLine;

namespace dude_cmd
{
    class DudeOptions
    {
        [Option("tcp")]
        public bool isTCP { get; set; }
        [Option("rs232")]
        public bool isRS232 { get; set; }

        [Option("tcp-ip")]
        public string tcpIP { get; set; }
        [Option("tcp-port", Default = -1)]
        public int tcpPort { get; set; }

        [Option("rs232-port", Default = -1)]
        public int rs232Port { get; set; }
        [Option("rs232-baud", Default = -1)]
        public int rs232Baud { get; set; }

        [Option("input", Required = true)]
        public string inputPath { get; set; }

        /// <summary>
        /// Matched case-insensitively against ENG and ROU; a missing or unparsable value gives
        /// English.
        /// </summary>
        [Option("language")]
        public string language { get; set; }
    }
}
