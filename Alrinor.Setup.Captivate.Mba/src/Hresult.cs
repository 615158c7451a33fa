namespace Alrinor.Setup.Captivate.Mba
{
    /// <summary>
    /// Helper methods for checking Win32 Hresult results.
    /// </summary>
    internal class Hresult
    {
        /// <summary>
        /// Returns true if the status indicates a failure.
        /// </summary>
        /// <param name="status">Status value from native code.</param>
        /// <returns>True if status was failing, otherwise false.</returns>
        public static bool Failed(int status)
        {
            return !Succeeded(status);
        }

        /// <summary>
        /// Returns true if the status indicates a success.
        /// </summary>
        /// <param name="status">Status value from native code.</param>
        /// <returns>True if status was successful or informational, otherwise false.</returns>
        public static bool Succeeded(int status)
        {
            // The high bit of an HRESULT marks failure, so any negative value fails, while zero
            // and positive codes such as S_FALSE (1) count as success.
            return 0 <= status;
        }
    }
}
