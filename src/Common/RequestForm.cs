namespace GarbeLix.DotnetLib.Common
{
    /// <summary>
    /// Every property starts null; Config is an untyped object the receiver must cast.
    /// </summary>
    public class RequestForm
    {
        /// <summary>
        /// 담당 함수
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// 요청 데이터
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// 요청 설정 값
        /// </summary>
        public object Config { get; set; }

        public RequestForm()
        {

        }
    }
}
