/*
 * Event arguments with a key and a message string, both fixed at construction and read-only; the
 * serial client uses them with key ScaleWeight.
 */
using System;

namespace AlleRel.MessageEargs
{
    public class EargsMessageReceives : EventArgs
    {
        private string messageKey;
        private string message;

        public EargsMessageReceives(string msgKey, string msg)
        {
            this.messageKey = msgKey;
            this.message = msg;
        }

        public string Message
        {
            get { return message; }
        }

        public string MessageKey
        {
            get { return messageKey; }
        }
    }
}
