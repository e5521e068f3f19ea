/*
 * A lazily created singleton whose one method closes whatever ICloseInstance it is given and then
 * logs an info message.
 */
using AlleRel.Common.Log;

namespace AlleRel.Common
{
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

        private CustomClose()
        {
        }

        /// <summary>
        /// The parameter hides the static instance field, so this closes the argument, not the
        /// singleton.
        /// </summary>
        public void CloseAll(ICloseInstance instance)
        {
            instance.Close();
            Logger.LogInfo("CustomClose.CloseAll", "关闭所有东西");
        }
    }
}
