namespace FortuneReqSender.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using FortuneServer;
    using Xunit;

    // Main reads reqconfig.txt from the working folder and writes to the console, both shared by
    // the whole process, so these tests stay in one class and run one at a time.
    public class ProgramTests
    {
        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // Runs the program's entry point in a new working folder that holds the given reqconfig.txt
        // and returns what it printed.
        static string Run(string[] config, params string[] args)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "reqconfig.txt"), config);
            var output = new StringWriter();
            Console.SetOut(output);
            Environment.CurrentDirectory = folder;
            typeof(ServiceResult).Assembly.EntryPoint.Invoke(null, new object[] { args });
            return output.ToString();
        }

        [Fact]
        public void FewerThanFourArgumentsPrintsUsageAndSendsNothing()
        {
            // Nothing listens on this port, so any request would throw.
            string output = Run(new[] { "URL:http://localhost:" + FreePort() + "/" }, "山田", "太郎", "1990");

            Assert.Equal("write arguments", output.Trim());
        }

        [Fact]
        public void CreatesTheReadingAndExecutesTheIdItGot()
        {
            int port = FreePort();
            using var server = new Server(port);

            Run(new[] { "URL:http://localhost:" + port + "/", "Client:3" }, "山田", "太郎", "1990", "4");

            Dictionary<string, object> reading = Assert.Single(server.Readings);
            Assert.Equal(new object[] { "山田", "太郎", 1990u, 4u, 3u, 1u, true },
                new[] { reading["family_name"], reading["name"], reading["year"], reading["month"], reading["date"], reading["id"], reading["executed"] });
            Assert.Equal(1u, ((Dictionary<string, uint>)reading["queries"])["pinball"]);
        }

        [Theory]
        [InlineData(0u, "URL:{0}")]
        [InlineData(7u, "URL:http://localhost:1/", "Client:5", "URL:{0}", "Client:7")]
        public void ClientIsSentAsDateAndALaterLineWins(uint date, params string[] config)
        {
            int port = FreePort();
            using var server = new Server(port);

            Run(Array.ConvertAll(config, line => string.Format(line, "http://localhost:" + port + "/")), "a", "b", "2000", "1");

            Assert.Equal(date, Assert.Single(server.Readings)["date"]);
        }
    }
}
