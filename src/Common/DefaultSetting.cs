using System.IO.Ports;

namespace GarbeLix.DotnetLib.Common
{
    /// <summary>
    /// Default로 사용하는 Serial모듈 옵션 값들
    /// </summary>
    public static class DefaultSetting
    {
        /// <summary>
        /// RS232C Default 초당 bit수
        /// </summary>
        public const string BAUDRATE = "9600";

        /// <summary>
        /// RS232C Default bitset수
        /// </summary>
        public const string DATABITS = "8";

        /// <summary>
        /// RS232C Default 종료 bit
        /// </summary>
        public const string STOPBITS = "1";

        /// <summary>
        /// RS232C Default 시스템 오류 확인 여부
        /// </summary>
        public const string PARITY = "None";

        /// <summary>
        /// RS232C Default TimeOut            
        /// </summary>
        public const int TIMEOUT = 2000;
    }
}
