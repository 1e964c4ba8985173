/*
 * Pairs an integer message type with its text; both stay settable after construction.
 */
using System;

namespace WpfControls
{
    public class MessageEntry
    {
        public MessageEntry(int type, string message)
        {
            Type = type;
            Message = message;
        }

        public int Type { get; set; }
        public string Message { get; set; }
    }
}
