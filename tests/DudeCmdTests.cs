/*
 * Runs the built dude_cmd as a child process and checks its exit code, its standard output and
 * what reaches the device. Each test's temporary folder holds receipt.txt and is the program's
 * working directory, so relative names like the input file and the serial link COM7 resolve there.
 * A loopback TcpListener and a socat pseudo-terminal act as the TCP and serial devices.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace tests
{
    public class DudeCmdTests
    {
        private const string script = "S,1,______,_,__;Apa;1.00;1;1;1;1;1\nT,1,______,_,__;\n";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public DudeCmdTests()
        {
            File.WriteAllText(Path.Combine(folder, "receipt.txt"), script);
        }

        // Runs the built dude_cmd in the test's folder; returns its exit code and output.
        private (int code, string output) Run(string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "dude_cmd"), args);
            info.WorkingDirectory = folder;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port; stopping the listener at once leaves
            // nothing listening there, so connecting to it is refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void Tcp_sends_the_script_and_wins_over_rs232()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Both links are given; the script arriving on the listener shows TCP is the one used.
            var run = Run(string.Format("--tcp --tcp-ip 127.0.0.1 --tcp-port {0} --rs232 --rs232-port 99 --rs232-baud 9600 --input receipt.txt", port));
            // Run has already waited for the program to exit, so its connection sits in the
            // listener's backlog.
            Assert.True(listener.Pending(), run.output);
            using (TcpClient client = listener.AcceptTcpClient())
            {
                Assert.Equal(script, new StreamReader(client.GetStream()).ReadToEnd());
            }
            listener.Stop();
            Assert.Equal(0, run.code);
        }

        [Fact]
        public void Rs232_sends_the_script_to_the_serial_port()
        {
            // socat makes a raw pseudo-terminal linked as COM7 in the test folder and copies what
            // is written to it to its standard output, quitting after 5 idle seconds.
            ProcessStartInfo info = new ProcessStartInfo("socat", "-u -T 5 PTY,link=COM7,raw,echo=0 STDOUT");
            info.WorkingDirectory = folder;
            info.RedirectStandardOutput = true;
            using (Process socat = Process.Start(info))
            {
                // Waits up to 100 × 50 ms = 5 s for the link to appear.
                for (int i = 0; i < 100 && !File.Exists(Path.Combine(folder, "COM7")); i++) Thread.Sleep(50);
                var run = Run("--rs232 --rs232-port 7 --rs232-baud 9600 --input receipt.txt");
                char[] received = new char[script.Length];
                int read = 0;
                while (read < received.Length)
                {
                    int n = socat.StandardOutput.Read(received, read, received.Length - read);
                    // A read of 0 is the end of socat's output, as when it exits, so fewer
                    // characters than the script may be compared.
                    if (n == 0) break;
                    read += n;
                }
                socat.Kill();
                Assert.Equal(0, run.code);
                Assert.Equal(script, new string(received, 0, read));
            }
        }

        [Fact]
        public void Incomplete_arguments_exit_with_minus_one()
        {
            var tcp = Run("--tcp --tcp-ip 127.0.0.1 --input receipt.txt");
            // Exit code 255 is the low byte of -1; a missing --input also gives 255.
            Assert.Equal((255, "Missing parameters for TCP connection!\n"), tcp);
            var rs232 = Run("--rs232 --rs232-port 7 --input receipt.txt");
            Assert.Equal((255, "Missing parameters for RS232 connection!\n"), rs232);
            Assert.Equal(255, Run("--tcp --tcp-ip 127.0.0.1 --tcp-port 4999").code);
        }

        [Fact]
        public void Driver_errors_print_message_and_exit_with_their_code()
        {
            var unconnected = Run("--input receipt.txt");
            // Expects one line ending in the driver's code in parentheses; the exit code is its
            // low byte, so code 300 would exit as 44.
            Match match = Regex.Match(unconnected.output, @"^\S.* \((\d+)\)\n$");
            Assert.True(match.Success, unconnected.output);
            Assert.Equal(int.Parse(match.Groups[1].Value) & 0xFF, unconnected.code);

            var refused = Run(string.Format("--tcp --tcp-ip 127.0.0.1 --tcp-port {0} --input receipt.txt", FreePort()));
            Assert.NotEqual(0, refused.code);
            Assert.Matches(@"^\S.* \(\d+\)\n$", refused.output);
        }

        [Fact]
        public void Language_rou_gives_the_drivers_romanian_message()
        {
            var run = Run(string.Format("--tcp --tcp-ip 127.0.0.1 --tcp-port {0} --language rou --input receipt.txt", FreePort()));
            Assert.Contains("Conexiunea nu poate fi deschisa", run.output);
        }
    }
}
