using AlleRel.Common.Log;


namespace AlleRel.Common
{
    //定义一个接口
    public interface ICloseInstance
    {
        void Close();
    }


    /// <summary>
    /// 自定义退出方式！
    /// </summary>    
    /// 
    public class CustomClose
    {
        private static CustomClose instance;

        public static CustomClose Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CustomClose();
                }
                return instance;
            }
        }

        private CustomClose() { }


        /// <summary>
        /// 关闭传入的实例
        /// </summary>
        public void CloseAll(ICloseInstance instance)
        {
            instance.Close();
            Logger.LogInfo("CustomClose.CloseAll", "关闭所有东西");
        }
    }
}
