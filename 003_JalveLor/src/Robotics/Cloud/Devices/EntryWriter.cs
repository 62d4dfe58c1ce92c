using System;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Statistics;

namespace JalveLor.Robotics.Cloud.Devices
{

    /// <summary>
    /// Delegate-based implementation of <see cref="IEntryWriter"/>.
    /// </summary>
    [Obsolete("Use a custom implementation of IEntryWriter instead")]
    public class EntryWriter : IEntryWriter
    {
        /// <summary>
        /// The type is not checked against what the delegates return; it only serves the lookup in
        /// WriteAsync.
        /// </summary>
        public EntryWriter(Func<string, IResourceContainer> onParse, Func<IResourceContainer, CancellationToken, Task> onSend, Type type)
        {
            this.ParseFunc = onParse;
            this.SendAsyncFunc = onSend;
            this.Type = type;
        }

        /// <summary>
        /// Gets the method to invoke when parsing.
        /// </summary>
        public Func<string, IResourceContainer> ParseFunc { get; }

        /// <summary>
        /// Gets the method to invoke when sending async.
        /// </summary>
        public Func<IResourceContainer, CancellationToken, Task> SendAsyncFunc { get; }

        /// <summary>
        /// Gets the type that is supported for this parser.
        /// </summary>
        public Type Type { get; }

        /// <inheritdoc />
        public IResourceContainer Parse(string body)
        {
            // Exceptions thrown here make the sync service move on to the next registered format.
            return ParseFunc.Invoke(body);
        }

        /// <inheritdoc />
        public Task SendAsync(IResourceContainer container, CancellationToken cancel)
        {
            return SendAsyncFunc.Invoke(container, cancel);
        }
    }
}
