/*
 * Builds requests in the same dynamic shape the example program uses and sends each through a new
 * SerialInterface.
 */
using System.Dynamic;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarbeLix.DotnetLib.Tests
{
    /// <summary>
    /// Forms requests as a calling program does and hands them to SerialInterface.AsyncRequest.
    /// </summary>
    internal static class Requests
    {
        public static async Task<dynamic> Send(string command, string data = null)
        {
            dynamic input = new ExpandoObject();
            input.Command = command;

            // Without data, no Data member is added at all, so the request carries only Command.
            if (data != null)
            {
                input.Data = data;
            }

            return await new SerialInterface().AsyncRequest(input);
        }

        /// <summary>
        /// timeout is an object so that a test can pass a non-integer value.
        /// </summary>
        public static async Task<dynamic> PortChange(string port, object timeout)
        {
            dynamic input = new ExpandoObject();
            input.Command = "PortChange";
            input.Port = new ExpandoObject();
            input.Port.Data = port;
            input.Timeout = new ExpandoObject();
            input.Timeout.Data = timeout;
            return await new SerialInterface().AsyncRequest(input);
        }
    }
}
