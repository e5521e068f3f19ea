using System;

namespace AlleRel.MessageEargs
{
    /// <summary>
    /// Event-argument type that adds no data to EventArgs.
    /// </summary>
    public class EargsClientDisconnect : EventArgs
    {
        public EargsClientDisconnect()
        {

        }
    }
}
