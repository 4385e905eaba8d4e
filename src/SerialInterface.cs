/*
 * Turns dynamic request objects into serial-port operations: opening, closing and listing ports,
 * and sending a command and waiting for its reply. AsyncRequest runs Request on a thread-pool
 * task, and Request switches on the Command string. The port lives in the shared
 * SerialConfig.SerialPort, and both Open and InitPort attach ReceivedDataFromPort to it. Control
 * clears the static receive buffer and writes the command. It then blocks on receiveDone until the
 * handler sees a complete reply matching one of the two patterns, or until the port's ReadTimeout
 * passes. The buffer, locks and wait handle are static, so every instance shares one exchange at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using System.Text;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using System.Text.RegularExpressions;
using GarbeLix.DotnetLib.Common;

namespace GarbeLix.DotnetLib
{
    public class SerialInterface
    {
        private string _Debug = "[MiviTec] [SerialInterface] ";
        /// <summary>
        /// Holds the text that ReceivedDataFromPort reads across several events until a whole reply
        /// has arrived; it is changed under receiveLock and emptied by Control before each write.
        /// </summary>
        private static string _ReceivedData = string.Empty;
        /// <summary>
        /// AutoReset means one successful WaitOne consumes the signal, so it does not carry over to
        /// the next command.
        /// </summary>
        private static EventWaitHandle receiveDone = new EventWaitHandle(false, EventResetMode.AutoReset);
        private static readonly object receiveLock = new object();
        /// <summary>
        /// Serializes Control so only one command waits for a reply at a time; two callers would
        /// otherwise clear and read the same static buffer.
        /// </summary>
        private static readonly object controlLock = new object();
        /// <summary>
        /// Reply without a payload: a lowercase letter, a number, OK or NG, any text, then a final
        /// 'x'. For example "a 12 OK x" matches, with " " captured as the second group.
        /// </summary>
        private const string responsePattern = @"^[a-z] \d+ (OK|NG)(.*)x$";
        /// <summary>
        /// Reply that carries a bracketed payload before the final 'x'. For example "b 3 OK
        /// &lt;data&gt;x" matches, with "data" as the third group.
        /// </summary>
        private const string commandResponsePattern = @"^[a-z] \d+ (OK|NG)(.*)<(.*)>x$";

        /// <summary>
        /// Request already turns its own exceptions into null, so callers must treat a null result
        /// as failure from either level.
        /// </summary>
        public async Task<dynamic> AsyncRequest(dynamic input)
        {
            try
            {
                return await Task.Run<dynamic>(() => Request(input));
            }
            catch (Exception e)
            {
                Debug.WriteLine(_Debug + "AsyncRequest :" + e.Message);
                return null;
            }
        }

        private dynamic Request(dynamic input)
        {
            try
            {
                // A missing Command member makes this cast throw, and the catch below returns
                // null; unknown command strings get a NOT_AVAILABLE response instead.
                switch ((string)input.Command)
                {
                    case "Initialize": return InitPort();
                    case "PortList":
                        return GetList(input);
                    case "PortChange":
                        return Open(input);
                    case "PortClose":
                        return Close();
                    case "PortControl":
                        return Control(input);

                    default:
                        return UnsupportedFeatures();
                }

            }
            catch (Exception e)
            {
                Debug.WriteLine(_Debug + "Func error" + e.Message);
                return null;
            }
        }

        private dynamic Open(dynamic input)
        {
            try
            {
                // Port and Timeout are read from nested Data members. If either is absent or has
                // the wrong type, the catch closes any port and reports FAIL.
                UserSetting.PORT = (string)input.Port.Data;
                UserSetting.TIMEOUT = (int)input.Timeout.Data;

                // An open port is closed first so the new one can be opened by name; Close also
                // sets the shared field to null.
                if (SerialConfig.SerialPort != null)
                {
                    if (SerialConfig.SerialPort.IsOpen)
                    {
                        Debug.WriteLine(_Debug + "Port close");
                        Close();
                    }
                }

                SerialConfig.SerialPort = new SerialPort();
                // The handler is attached before Open so no incoming bytes are missed.
                SerialConfig.SerialPort.DataReceived += new SerialDataReceivedEventHandler(ReceivedDataFromPort); // Port으로부터 데이터 수신시 이벤트 생성
                SerialConfig.SerialPort.PortName = UserSetting.PORT;
                SerialConfig.SerialPort.BaudRate = Convert.ToInt32(DefaultSetting.BAUDRATE);
                SerialConfig.SerialPort.DataBits = Convert.ToInt32(DefaultSetting.DATABITS);
                SerialConfig.SerialPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), DefaultSetting.STOPBITS);
                SerialConfig.SerialPort.Parity = (Parity)Enum.Parse(typeof(Parity), DefaultSetting.PARITY);
                // ReadTimeout is also the number of milliseconds Control waits for a reply.
                SerialConfig.SerialPort.ReadTimeout = UserSetting.TIMEOUT;
                SerialConfig.SerialPort.WriteTimeout = UserSetting.TIMEOUT;
                SerialConfig.SerialPort.Open();

                return MakeResponse("Open", ResponseCode.SUCCESS);                
            }
            catch
            {
                // Disposes a port that was half set up and leaves the field null, so Control then
                // answers NOT_AVAILABLE.
                Close();
                Debug.WriteLine(_Debug + "Serial port init fail !!!");
                return MakeResponse("Open", ResponseCode.FAIL);
            }
        }

        private dynamic Close()
        {
            try
            {
                if (SerialConfig.SerialPort != null)
                {
                    SerialConfig.SerialPort.Close();
                    SerialConfig.SerialPort.Dispose();

                    Debug.WriteLine(_Debug + "Serial port close");
                }

                return MakeResponse("Close", ResponseCode.SUCCESS);                
            }
            catch (Exception e)
            {
                Debug.WriteLine(_Debug + "Serial port close fail :", e.Message);
                return MakeResponse("Close", ResponseCode.FAIL);                
            }
            finally
            {
                // Runs whether closing succeeded or threw, so later calls always see no port.
                SerialConfig.SerialPort = null;
            }
        }

        private dynamic GetList(dynamic input)
        {
            try
            {
                ResponseForm res = new ResponseForm();
                RequestForm req = MakeRequestData(input);
                res.Command = req.Command;
                string[] port = SerialPort.GetPortNames();
                // The sort compares strings, not port numbers, so "COM10" comes before "COM3";
                // InitPort relies on this order when it picks port[0].
                Array.Sort(port);                

                res.Data = port;                

                return res;
            }
            catch (Exception e)
            {
                Debug.WriteLine(_Debug + "GetPortList : ", e.Message);
                return null;
            }
        }

        private dynamic Control(dynamic input)
        {
            // Entered before the try so the finally only exits a lock that is actually held.
            Monitor.Enter(controlLock);
            try
            {                
                ResponseForm res = new ResponseForm();                                
                RequestForm req = MakeRequestData(input);
                res.Command = req.Command;

                // Clearing the buffer and resetting the signal together under receiveLock keeps
                // the handler from appending or signalling in between.
                lock (receiveLock)
                {
                    _ReceivedData = string.Empty;
                    receiveDone.Reset();
                }

                if (SerialConfig.SerialPort != null && SerialConfig.SerialPort.IsOpen)
                {
                    // WriteData swallows write errors, so a failed write ends as TIME_OUT after
                    // the full wait.
                    WriteData(req.Data);

                    if (receiveDone.WaitOne(SerialConfig.SerialPort.ReadTimeout))
                    {
                        Debug.WriteLine(_Debug + $"Received Ack message : {_ReceivedData}");
                        res.Data = _ReceivedData;
                        res.resCode = ResponseCode.SUCCESS;
                    }
                    else
                    {
                        Debug.WriteLine(_Debug + $"Time out : {req.Data}");
                        res.Data = null;
                        res.resCode = ResponseCode.TIME_OUT;
                    }
                }
                else
                {
                    Debug.WriteLine(_Debug + $"Not Available: {req.Data}");
                    res.Data = null;
                    res.resCode = ResponseCode.NOT_AVAILABLE;
                }

                return res;
            }
            catch (Exception e)
            {
                Debug.WriteLine(_Debug + "Error : " + e.Message);
                return null;
            }
            finally
            {
                Monitor.Exit(controlLock);
            }
        }

        private void WriteData(string data)
        {
            try
            {
                // ASCII encoding replaces any non-ASCII character with '?' before sending.
                Byte[] val = Encoding.ASCII.GetBytes(data);                
                SerialConfig.SerialPort.Write(val, 0, val.Length);
                Debug.WriteLine(_Debug + "WriteData: " + data);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(_Debug + "WriteData error: " + ex.Message);
            }            
        }
        
        /// <summary>
        /// Opens the first port in sorted order with the default settings. With no ports present it
        /// returns SUCCESS and leaves the current port untouched.
        /// </summary>
        private dynamic InitPort()
        {
            try
            {
                string[] port = SerialPort.GetPortNames();
                Array.Sort(port);

                if (port.Count() > 0)
                {
                    Close();
                    SerialConfig.SerialPort = new SerialPort();
                    SerialConfig.SerialPort.DataReceived += new SerialDataReceivedEventHandler(ReceivedDataFromPort); // Port으로부터 데이터 수신시 이벤트 생성
                    SerialConfig.SerialPort.PortName = port[0];
                    SerialConfig.SerialPort.BaudRate = Convert.ToInt32(DefaultSetting.BAUDRATE);
                    SerialConfig.SerialPort.DataBits = Convert.ToInt32(DefaultSetting.DATABITS);
                    SerialConfig.SerialPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), DefaultSetting.STOPBITS);
                    SerialConfig.SerialPort.Parity = (Parity)Enum.Parse(typeof(Parity), DefaultSetting.PARITY);
                    SerialConfig.SerialPort.ReadTimeout = DefaultSetting.TIMEOUT;
                    SerialConfig.SerialPort.WriteTimeout = DefaultSetting.TIMEOUT;
                    SerialConfig.SerialPort.Open();
                }

                return MakeResponse("InitSerialPort", ResponseCode.SUCCESS);                
            }
            catch
            {
                // Leaves no port referenced, so Control reports NOT_AVAILABLE until a later open
                // succeeds.
                SerialConfig.SerialPort = null;
                Debug.WriteLine(_Debug + "Serial port init fail !!!");
                return MakeResponse("InitSerialPort", ResponseCode.FAIL);                
            }
        }
                
        private dynamic UnsupportedFeatures()
        {
            return MakeResponse("UnsupportedFeatures", ResponseCode.NOT_AVAILABLE);            
        }                

        /// <summary>
        /// Status-only operations return a ResponseObject, while GetList and Control build a
        /// ResponseForm that carries data.
        /// </summary>
        private ResponseObject MakeResponse(string func, Enum code)
        {
            ResponseObject response = new ResponseObject
            {
                Function = func,
                ResCode = code,
            };

            return response;
        }

        /// <summary>
        /// Each member is copied only when present and otherwise set to null, so a request without
        /// Data or Config does not throw here.
        /// </summary>
        private RequestForm MakeRequestData(dynamic input)
        {
            RequestForm output = new RequestForm();
            output.Command = (HasProperty(input, "Command") == true) ? (string)input.Command : null;
            output.Data = (HasProperty(input, "Data") == true) ? (string)input.Data : null;
            output.Config = (HasProperty(input, "Config") == true) ? input.Config : null;
            return output;
        }

        /// <summary>
        /// ExpandoObject members are dictionary keys rather than CLR properties, hence the separate
        /// branch; other objects are checked for a public property by reflection. A null object
        /// throws inside the try and gives false.
        /// </summary>
        public bool HasProperty(dynamic obj, string name)
        {
            try
            {
                Type objType = obj.GetType();

                if (objType == typeof(ExpandoObject))
                {
                    return ((IDictionary<string, object>)obj).ContainsKey(name);
                }

                return objType.GetProperty(name) != null;
            }
            catch (Exception e)
            {
                Debug.WriteLine(_Debug + "HasProperty : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs on the port's event thread. ReadExisting returns whatever bytes are buffered, so a
        /// reply can arrive in pieces: "a 1 O" only logs continue, and a later "K x" completes "a 1
        /// OK x" and sets receiveDone.
        /// </summary>
        private void ReceivedDataFromPort(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string data = SerialConfig.SerialPort.ReadExisting();

                // Empty reads are ignored and leave the buffer and the signal as they were.
                if (data != string.Empty)
                {
                    lock (receiveLock)
                    {
                        _ReceivedData += data;

                        // The presence of '<' decides which pattern applies, so a reply with an
                        // opening bracket completes only once its closing '>' and the final 'x'
                        // have arrived.
                        if (_ReceivedData.Contains('<') && Regex.IsMatch(_ReceivedData, commandResponsePattern))
                        {
                            Debug.WriteLine(_Debug + "Integrated command finish : " + _ReceivedData);
                            receiveDone.Set();
                        }
                        else if (!_ReceivedData.Contains('<') && Regex.IsMatch(_ReceivedData, responsePattern))
                        {
                            Debug.WriteLine(_Debug + "Normal command finish : " + _ReceivedData);
                            receiveDone.Set();
                        }
                        else
                        {
                            Debug.WriteLine(_Debug + "continue : " + _ReceivedData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(_Debug + "error : " + ex.Message);
            }
        }
    }
}
