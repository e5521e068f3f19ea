/*
 * Event arguments that carry one integer, set in the constructor and exposed read-only as
 * PacketOnNumber.
 */
using System;

namespace AlleRel.Views.Eargs
{
    public class EargsPacketOn : EventArgs
    {
        private int packetOnNumber;
        public EargsPacketOn(int number)
        {
            packetOnNumber = number;
        }

        public int PacketOnNumber
        {
            get
            {
                return packetOnNumber;
            }
        }

    }
}
