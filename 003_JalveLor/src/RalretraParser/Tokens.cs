using System.Collections.Generic;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// Class object that contains an attribute setup in tokenized format. 
    /// One argument may contain multiple values, so we have to save argument values in a 2D array so that we can account for all variations.
    /// </summary>
    public class Tokens
    {
        /// <summary>
        /// The outer list has one entry per argument. Each inner list holds every value that
        /// argument may take, so one argument can carry several values.
        /// </summary>
        public List<List<ArgumentValue>> ArgumentValues { get; } = new List<List<ArgumentValue>>();
        public List<int> Arguments { get; set; } = new List<int>();
        public int SelectedArgument { get; set; }
        public int Family { get; set; }
        public int Command { get; set; }
        public int Default { get; set; }
        public int DefaultSize { get; set; } = 0;
        public string Text { get; set; }
    }
} 
