/*
 * Immutable pair naming a file and a method, both set at construction.
 */
namespace JalveLor.Bundle
{
    public class CleanupSection
    {
        public CleanupSection(string filename, string method)
        {
            File = filename;
            Method = method;
        }

        public string Method { get; }
        public string File { get; }
    }
}
