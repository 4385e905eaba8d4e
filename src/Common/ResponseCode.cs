using System.IO.Ports;

namespace GarbeLix.DotnetLib.Common
{
    /// <summary>
    /// 응답코드 모음
    /// </summary>
    public enum ResponseCode
    {
        /// <summary>
        /// 실패
        /// </summary>
        FAIL,

        /// <summary>
        /// 성공
        /// </summary>
        SUCCESS,

        /// <summary>
        /// 시리얼포트 비정상적 사용
        /// </summary>
        NOT_AVAILABLE,

        /// <summary>
        /// 타임아웃
        /// </summary>
        TIME_OUT
    }
}
