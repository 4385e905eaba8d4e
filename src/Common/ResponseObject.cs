using System;

namespace GarbeLix.DotnetLib.Common
{
    /// <summary>
    /// ResCode accepts any enum type; both properties start null.
    /// </summary>
    public class ResponseObject
    {
        /// <summary>
        /// 실행한 함수의 이름
        /// </summary>
        public string Function { get; set; }

        /// <summary>
        /// 실행한 함수 실행 결과
        /// </summary>
        public Enum ResCode { get; set; }
    }
}
