using System;

namespace AlleRel.Views.Eargs
{
    public class EargsResetPlat : EventArgs
    {
        public EargsResetPlat()
        {
        }
    }
}
