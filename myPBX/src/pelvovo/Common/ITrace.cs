namespace pelvovo.Common
{
    /// <summary>
    /// Trace sink shared by the program and its subsystems.
    /// </summary>
    public interface ITrace
    {
        /// <summary>
        /// Writes the text as it is (no formatting).
        /// </summary>
        void Trace(string text);

        void Trace(string format, params object[] args);
    }
}
