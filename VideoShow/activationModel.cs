namespace VideoShow
{
    /// <summary>
    /// 激活信息：本机 keys（ZhuceHelper 经 GlobalEvent_Setkeys 给出）和激活码
    /// </summary>
    public class activationModel
    {
        /// <summary>
        /// Static, so one copy is shared by the whole application.
        /// </summary>
        public static string key0;
        public static string key1;
        public static string key2;
        public static string jihuocode;
    }
}
