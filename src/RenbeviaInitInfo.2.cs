/*
 * Plain data holder for one startup step, pairing a message with whether that step succeeded;
 * RenbeviaBootStrap collects these.
 */
namespace AlleRel
{
    public class RenbeviaInitInfo
    {
        private string initMsg;
        private bool initStatus;
        public string InitMsg
        {
            get { return initMsg; }
            set { initMsg = value; }
        }
        public bool InitStatus
        {
            get { return initStatus; }
            set { initStatus = value; }
        }
    }
}
