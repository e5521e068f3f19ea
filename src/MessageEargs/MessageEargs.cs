/*
 * Event argument types for connection and message events. Two carry no data: one for a client
 * connecting and one for it disconnecting. The other two pair a message key with a payload, either
 * a SortInfo or a plain string. Each payload type stores its values once in the constructor and
 * exposes them only through getters, so a handler cannot replace what the sender passed.
 */
using System;

using AlleRel.Common;
using AlleRel.Bussiness;

namespace AlleRel.MessageEargs
{
    /// <summary>
    /// MessageController用来触发Event的Eargs
    /// </summary>
    public class EargsClientConnect : EventArgs
    {
        public EargsClientConnect()
        {

        }

    }

    public class EargsClientDisconnect : EventArgs
    {
        public EargsClientDisconnect()
        {

        }

    }

    public class EargsSortMessageReceived : EventArgs
    {
        private SortInfo message;
        private string messageKey;
        /// <summary>
        /// Both arguments are stored as given, without null checks, so a null key or payload
        /// reaches handlers unchanged.
        /// </summary>
        public EargsSortMessageReceived(string msgKey, SortInfo sortInfo)
        {
            this.messageKey = msgKey;
            this.message = sortInfo;
        }

        public SortInfo Message
        {
            get { return this.message; }
        }

        public string MessageKey
        {
            get
            {
                return this.messageKey;
            }
        }
    }

    public class EargsMessageReceives : EventArgs
    {
        private string message;
        private string messageKey;
        public EargsMessageReceives(string msgKey, string msg)
        {
            this.messageKey = msgKey;
            this.message = msg;
        }

        public string Message
        {
            get { return this.message; }
        }

        public string MessageKey
        {
            get
            {
                return this.messageKey;
            }
        }
    }
}
