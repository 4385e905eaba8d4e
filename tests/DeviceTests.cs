/*
 * Exercises the port commands against a device on the port named by SERIAL_PORT. xUnit builds a
 * new instance for each test, so InitializeAsync opens that port with a 2000 ms timeout before
 * every test and DisposeAsync sends PortClose after it, and each test starts with
 * SerialConfig.SerialPort open. The tests read and replace that static port, which is why they run
 * one at a time.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading.Tasks;
using GarbeLix.DotnetLib.Common;
using Xunit;

namespace GarbeLix.DotnetLib.Tests
{
    /// <summary>
    /// The port jobs, through the stand-in device that stubs/serial-line.sh puts at SERIAL_PORT.
    /// </summary>
    public class DeviceTests : IAsyncLifetime
    {
        private const int Timeout = 2000;
        /// <summary>
        /// Read once, when the class is first used; if it is null or empty, every test fails in
        /// InitializeAsync with the message below.
        /// </summary>
        private static readonly string Port = Environment.GetEnvironmentVariable("SERIAL_PORT");

        public async Task InitializeAsync()
        {
            Assert.False(string.IsNullOrEmpty(Port), "SERIAL_PORT is not set: run the tests through stubs/serial-line.sh");
            ResponseObject res = await Requests.PortChange(Port, Timeout);

            Assert.Equal("Open", res.Function);
            Assert.Equal(ResponseCode.SUCCESS, res.ResCode);
            Assert.True(SerialConfig.SerialPort.IsOpen);
        }

        public async Task DisposeAsync()
        {
            await Requests.Send("PortClose");
        }

        /// <summary>
        /// Each expected answer is the command with " OK" after its first two fields, so the second
        /// case checks that a bracketed part still arrives in one Data string.
        /// </summary>
        [Theory]
        [InlineData("a 1x", "a 1 OKx")]
        [InlineData("b 2 <c 3>x", "b 2 OK <c 3>x")]
        public async Task PortControlGetsTheDevicesAnswerWhole(string command, string answer)
        {
            ResponseForm res = await Requests.Send("PortControl", command);

            Assert.Equal("PortControl", res.Command);
            Assert.Equal(ResponseCode.SUCCESS, res.resCode);
            Assert.Equal(answer, res.Data);
        }

        [Fact]
        public async Task TwoPortControlsAtOnceGetAnAnswerEach()
        {
            // Both requests start before either is awaited, so they overlap, and each must get its
            // own answer rather than the other's.
            Task<dynamic> first = Requests.Send("PortControl", "a 1x");
            Task<dynamic> second = Requests.Send("PortControl", "b 2x");

            ResponseForm a = await first;
            ResponseForm b = await second;
            Assert.Equal("a 1 OKx", a.Data);
            Assert.Equal("b 2 OKx", b.Data);
        }

        [Fact]
        public async Task PortControlWithNoAnswerTimesOut()
        {
            Stopwatch watch = Stopwatch.StartNew();
            ResponseForm res = await Requests.Send("PortControl", "?x");

            Assert.Equal(ResponseCode.TIME_OUT, res.resCode);
            Assert.Null(res.Data);
            // With Timeout at 2000, the wait must last between 1950 and 6000 ms.
            Assert.InRange(watch.ElapsedMilliseconds, Timeout - 50, Timeout * 3);
        }

        [Fact]
        public async Task AnAnswerAfterTheTimeoutIsNotTakenForTheNextOne()
        {
            // Reopening with a 100 ms timeout lets "a 1x" time out before the device's answer
            // arrives; the 500 ms delay lets that answer come in, and the next "?x" must still
            // time out rather than receive it.
            await Requests.PortChange(Port, 100);
            ResponseForm late = await Requests.Send("PortControl", "a 1x");
            await Task.Delay(500);

            ResponseForm res = await Requests.Send("PortControl", "?x");

            Assert.Equal(ResponseCode.TIME_OUT, late.resCode);
            Assert.Equal(ResponseCode.TIME_OUT, res.resCode);
        }

        [Fact]
        public async Task PortChangeOnAnOpenPortReopensIt()
        {
            SerialPort old = SerialConfig.SerialPort;

            ResponseObject res = await Requests.PortChange(Port, Timeout);

            Assert.Equal(ResponseCode.SUCCESS, res.ResCode);
            Assert.False(old.IsOpen);
            Assert.NotSame(old, SerialConfig.SerialPort);
            Assert.True(SerialConfig.SerialPort.IsOpen);
        }

        [Fact]
        public async Task PortChangeThatFailsClosesTheOpenPort()
        {
            SerialPort old = SerialConfig.SerialPort;

            // The timeout is passed as the string "2000" rather than an int, which must fail after
            // the open port has already been closed.
            ResponseObject res = await Requests.PortChange(Port, "2000");

            Assert.Equal(ResponseCode.FAIL, res.ResCode);
            Assert.False(old.IsOpen);
            Assert.Null(SerialConfig.SerialPort);
        }

        [Fact]
        public async Task InitializeClosesTheOpenPortBeforeOpeningTheFirstListed()
        {
            SerialPort old = SerialConfig.SerialPort;

            await Requests.Send("Initialize");

            // With at least one port listed, the old port must be closed; with none, it must stay
            // open.
            Assert.Equal(SerialPort.GetPortNames().Length > 0, !old.IsOpen);
        }

        [Fact]
        public async Task PortCloseClosesThePort()
        {
            ResponseObject res = await Requests.Send("PortClose");

            Assert.Equal("Close", res.Function);
            Assert.Equal(ResponseCode.SUCCESS, res.ResCode);
            Assert.Null(SerialConfig.SerialPort);
            ResponseForm control = await Requests.Send("PortControl", "a 1x");
            Assert.Equal(ResponseCode.NOT_AVAILABLE, control.resCode);
        }
    }
}
