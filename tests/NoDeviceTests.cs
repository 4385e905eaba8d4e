/*
 * Covers the commands that need no device: listing ports, Initialize, PortChange to a path that
 * does not exist, PortControl with no port open, unknown commands and the example program's
 * handling of its input. The class opens no port of its own, and the Initialize test sends
 * PortClose in a finally block so that a port it opened does not carry into later tests.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading.Tasks;
using GarbeLix.DotnetLib.Common;
using Xunit;

namespace GarbeLix.DotnetLib.Tests
{
    /// <summary>
    /// The jobs that need no device at the other end of the line.
    /// </summary>
    public class NoDeviceTests
    {
        [Fact]
        public async Task PortListGivesTheSortedPortNames()
        {
            string[] expected = SerialPort.GetPortNames();
            // PortList must return the names already sorted, so the system list is sorted here
            // before comparing.
            Array.Sort(expected);

            ResponseForm res = await Requests.Send("PortList");

            Assert.Equal("PortList", res.Command);
            Assert.Equal(expected, (string[])res.Data);
        }

        [Fact]
        public async Task InitializeOpensTheFirstListedPort()
        {
            ResponseForm list = await Requests.Send("PortList");
            string[] ports = (string[])list.Data;

            ResponseObject res = await Requests.Send("Initialize");

            try
            {
                Assert.Equal("InitSerialPort", res.Function);
                // With no ports listed, Initialize must leave SerialConfig.SerialPort null.
                Assert.Equal(ports.Length > 0 ? ports[0] : null, SerialConfig.SerialPort?.PortName);
            }
            finally
            {
                await Requests.Send("PortClose");
            }
        }

        [Fact]
        public async Task PortChangeToAMissingPortFails()
        {
            ResponseObject res = await Requests.PortChange("/dev/no-such-port", 500);

            Assert.Equal("Open", res.Function);
            Assert.Equal(ResponseCode.FAIL, res.ResCode);
            Assert.Null(SerialConfig.SerialPort);
        }

        [Fact]
        public async Task PortControlWithNoPortOpenIsNotAvailable()
        {
            ResponseForm res = await Requests.Send("PortControl", "a 1x");

            Assert.Equal(ResponseCode.NOT_AVAILABLE, res.resCode);
            Assert.Null(res.Data);
        }

        [Fact]
        public async Task TheExampleRejectsAPortChangeLineWithoutATimeoutAndGoesOn()
        {
            StringWriter output = new StringWriter();
            // The first line lacks MS and the second has a non-integer MS, so both only print the
            // usage message; the end of the reader ends Main's loop, and output ending with
            // Reboot's description shows the loop went on past them.
            Console.SetIn(new StringReader("PortChange /dev/no-such-port\nPortChange /dev/no-such-port soon\nReboot\n"));
            Console.SetOut(output);

            await Example.Program.Main();

            Assert.EndsWith("Function: UnsupportedFeatures, ResCode: NOT_AVAILABLE" + Environment.NewLine, output.ToString());
        }

        [Fact]
        public async Task AnUnknownCommandIsUnsupported()
        {
            ResponseObject res = await Requests.Send("Reboot");

            Assert.Equal("UnsupportedFeatures", res.Function);
            Assert.Equal(ResponseCode.NOT_AVAILABLE, res.ResCode);
        }
    }
}
