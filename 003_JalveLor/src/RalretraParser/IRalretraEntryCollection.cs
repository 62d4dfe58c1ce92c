using System.Collections.Generic;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// An entry is any static type defined by Ralretra, such as an argument, a response or an event.
    /// </summary>
    public interface IRalretraEntryCollection : IReadOnlyDictionary<string, RalretraArgument>
    {
        /// <summary>
        /// Tries to get the value of the given name or fallback to the provided generic value.
        /// </summary>
        /// <param name="name">Name of the value to get</param>
        /// <param name="success">True if the value was read, otherwise false.</param>
        /// <param name="fallback">The fallback value to return if success is false.</param>
        /// <typeparam name="T">Any data type that value can be</typeparam>
        /// <returns>The done value, but of type T.</returns>
        T TryGetValueOrFallback<T>(string name, out bool success, T fallback);
    }
}
