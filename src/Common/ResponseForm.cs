using System;

namespace GarbeLix.DotnetLib.Common
{
    /// <summary>
    /// resCode takes any enum type, so ResponseCode is not enforced; all properties start null.
    /// </summary>
    public class ResponseForm
    {
        /// <summary>
        /// 어떠한 명령어를 실행한 것인지 구분의 담당 문자열
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// 어떠한 데이터를 반환받았는지
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// 응답 코드
        /// </summary>
        public Enum resCode { get; set; }

        public ResponseForm()
        {

        }
    }
}
