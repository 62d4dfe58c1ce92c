namespace Robotics.ConsumerProgramming.Helpers
{
    public static class EnvironmentHelper
    {
        /// <summary>
        /// Returns true if application is built in debug mode.
        /// </summary>
        public static bool IsDebug()
        {
#if DEBUG
            return true;
#else
            return false;
#endif
        }

        /// <summary>
        /// Gets a string to append to a path, to seperate e.g. Production, Stage or Beta appliations.
        /// </summary>
        /// <returns>A string like "" or "_stage" or "_beta".</returns>
        public static string GetEnvironmentSuffix()
        {
#if PROD
            return string.Empty;
#elif STAGE
            return "_stage";
#elif UAT
            return "_beta";
#else
            return string.Empty;
#endif
        }
    }
}
