namespace GarbeLix.DotnetLib.Common
{
    /// <summary>
    /// Static: PORT starts null and TIMEOUT zero until the caller assigns them.
    /// </summary>
    public static class UserSetting
    {
        /// <summary>
        /// 라이브러리 사용을 시작할때 Port 이름을 넣어준다.
        /// </summary>
        public static string PORT { get; set; }

        /// <summary>
        /// 라이브러리 사용을 시작할때 TimeOut을 넣어준다.
        /// </summary>
        public static int TIMEOUT { get; set; }
    }
}
