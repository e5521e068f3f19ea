/*
 * Event-argument type that adds no data to EventArgs.
 */
using System;

namespace AlleRel.MessageEargs
{
    public class EargsClientConnect : EventArgs
    {
        public EargsClientConnect()
        {

        }
    }
}
