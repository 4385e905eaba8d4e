using System.IO.Ports;

namespace GarbeLix.DotnetLib.Common
{
    /// <summary>
    /// Static: all callers share one SerialPort, null until assigned; IsPortOpen starts false.
    /// </summary>
    public static class SerialConfig
    {
        /// <summary>
        /// 현재 사용중인 SerialPort 객체
        /// </summary>
        public static SerialPort SerialPort { get; set; }

        /// <summary>
        /// TimeOut
        /// </summary>
        public static int TimeOut { get; set; }

        /// <summary>
        /// 처음 시작할때 Port open을 체크하기 위해서 작성됨
        /// </summary>
        public static bool IsPortOpen { get; set; }

    }
}
