namespace AlleRel
{
    /// <summary>
    /// Outcome of one startup step, as message text and a success flag, collected in
    /// RenbeviaBootStrap.ListInitInfo.
    /// </summary>
    public class RenbeviaInitInfo
    {
        private string initMsg;
        /// <summary>
        /// 初始化信息状态
        /// </summary>
        public string InitMsg
        {
            get
            {
                return initMsg;
            }
            set
            {
                initMsg = value;
            }
        }

        private bool initStatus;
        /// <summary>
        /// 初始化状态
        /// </summary>
        public bool InitStatus
        {
            get
            {
                return initStatus;
            }
            set
            {
                initStatus = value;
            }
        }
    }

}
