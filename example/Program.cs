/*
 * Reads request lines from standard input until it ends, turns each into a dynamic ExpandoObject
 * request, awaits one SerialInterface's AsyncRequest shared by all lines and writes a one-line
 * description of the response. The first word is the command, PortChange and PortControl take the
 * rest of the line as arguments, and a malformed PortChange is answered here without any request.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using GarbeLix.DotnetLib.Common;

namespace GarbeLix.DotnetLib.Example
{
    /// <summary>
    /// The calling program's part: one request a line from standard input, one response a line out.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            SerialInterface serial = new SerialInterface();
            string line;

            while ((line = Console.ReadLine()) != null)
            {
                // Splits at the first space only, so "PortControl a 1x" gives ["PortControl", "a
                // 1x"] and the control text keeps its inner spaces.
                string[] words = line.Split(' ', 2);
                dynamic input = new ExpandoObject();
                input.Command = words[0];

                if (words[0] == "PortChange" && words.Length > 1)
                {
                    string[] args = words[1].Split(' ');
                    int timeout;

                    // For "PortChange COM3 500" args is ["COM3", "500"] and timeout 500; a missing
                    // or non-integer MS prints the usage line and skips the request.
                    if (args.Length < 2 || !int.TryParse(args[1], out timeout))
                    {
                        Console.WriteLine("PortChange needs PORT MS, MS a whole number");
                        continue;
                    }

                    input.Port = new ExpandoObject();
                    input.Port.Data = args[0];
                    input.Timeout = new ExpandoObject();
                    input.Timeout.Data = timeout;
                }
                else if (words[0] == "PortControl" && words.Length > 1)
                {
                    input.Data = words[1];
                }

                object res = await serial.AsyncRequest(input);
                Console.WriteLine(Describe(res));
            }
        }

        private static string Describe(object res)
        {
            if (res is ResponseObject obj)
            {
                return $"Function: {obj.Function}, ResCode: {obj.ResCode}";
            }

            if (res is ResponseForm form)
            {
                // Port lists come back as a string[], joined with spaces so they print on one
                // line.
                object data = form.Data is string[] ports ? string.Join(" ", ports) : form.Data;
                return $"Command: {form.Command}, Data: {data}, resCode: {form.resCode}";
            }

            return "null";
        }
    }
}
