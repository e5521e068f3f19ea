/*
 * Event arguments with no data, so raising the event is the whole signal.
 */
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
