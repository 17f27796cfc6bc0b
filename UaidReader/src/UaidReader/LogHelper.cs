namespace UaidReader
{
    using UaidReader.Abstraction;

    /// <summary>
    /// Log facade; the text goes to the sink in Logger, and nowhere when none is set.
    /// </summary>
    public static class LogHelper
    {
        public static LoggerBase Logger { get; set; }

        public static void Log(string format, params object[] args)
        {
            var logger = Logger;
            if (logger == null) return;
            logger.Log(args != null && args.Length > 0 ? string.Format(format, args) : format);
        }
    }
}
