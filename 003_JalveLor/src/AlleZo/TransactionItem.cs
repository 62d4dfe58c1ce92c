using System;

using JalveLor.RalretraParser;

namespace JalveLor.AlleZo
{
    /// <summary>A transaction is a RalretraElement that is expected to generate a return message
    /// as opposed to a signal that doesn't expect a response.</summary>
    public class TransactionItem
    {
        /// <summary>
        /// Links a request id to the callback that runs when the matching response element arrives.
        /// </summary>
        public TransactionItem (int id, Action<RalretraElement> receivedAction, RalretraElement ralretraElement)
        {
            this.Id = id;
            this.Action = receivedAction;
            this.RalretraElement = ralretraElement;
        }

        public int Id { get; set; }

        public RalretraElement RalretraElement { get; set; }

        public Action<RalretraElement> Action { get; set; }
    }
}
