using System.Threading;
using JalveLor.Interfaces;

namespace JalveLor.AlleZo
{
    /// <summary>
    /// Provides simple utilities for handling things such as
    /// sleeping and switching configurations.
    /// </summary>
    public interface IRalretraUtils
    {
        /// <summary>
        /// Cancelling this token ends SleepSeconds early.
        /// </summary>
        CancellationToken SleepCancellationToken { get; set; }
        
        /// <summary>
        /// Gives the serial port used by these utilities.
        /// </summary>
        ISerialComPort SerialComPort { get; }

        /// <summary>
        /// Sets the authentication key for a specific type.
        /// </summary>
        /// <param name="typeName">The name of the key type. For example 'account'.</param>
        /// <param name="value">The value of the key. For example 'username;password'.</param>
        bool SetAuthenticationKey(string typeName, string value);
        
        /// <summary>
        /// Apply a configuration from file.
        /// </summary>
        /// <param name="articleNumber">File name of the configuration. Will be prepended by Configurations/ and appended with .cfg</param>
        void ApplyConfiguration(string articleNumber);
        
        /// <summary>
        /// Converts a raw byte array to a string that is ready to be parsed by Ralretra protocol.
        /// </summary>
        /// <param name="byteArray">The raw bytes of the message.</param>
        string ByteArrayToString(byte[] byteArray);

        /// <summary>
        /// Detects of the provided port exists on the local system.
        /// </summary>
        /// <param name="comName">Port name, such as '/dev/ttyXX'.</param>
        bool IsCOMPortPresent(string comName);
        
        /// <summary>
        /// Performs the a path aggregation of the relative path and working directory.
        /// </summary>
        /// <param name="relativePath">The relative path, for example: 'Configurations/file.cfg'</param>
        string GetAbsolutePath(string relativePath);
        
        /// <summary>
        /// Changes the current working directory.
        /// </summary>
        /// <param name="workingDirectory">The path to the new working directory.</param>
        void SetWorkingDirectory(string workingDirectory);

        /// <summary>
        /// Sleeps the current thread for a specific amount of seconds.
        /// </summary>
        /// <param name="seconds">The duration to sleep for. Real time, non discrete to Ralretra sleep.</param>
        void SleepSeconds(float seconds);
        
        /// <summary>
        /// Gets the version of the JalveLor library.
        /// </summary>
        string GetJalveLorVersion();
    }
}
