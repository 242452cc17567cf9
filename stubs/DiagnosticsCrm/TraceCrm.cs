// Replacement for the maker's diagnostics library (DiagnosticsCrm): traces and logged exceptions
// go to standard error.
using System;

namespace DiagnosticsCrm
{
    public enum TraceType { Debug, Info, Warning, Error }

    public class TraceCrm
    {
        private Type owner;
        private TraceType level;

        /// <summary>Lines below the given level are left out.</summary>
        public TraceCrm(Type owner, TraceType level)
        {
            this.owner = owner;
            this.level = level;
        }

        public void WriteLine(TraceType type, string text)
        {
            if (type >= level)
                Console.Error.WriteLine("{0} {1}: {2}", type, owner.Name, text);
        }
    }

    public static class ExceptionLogging
    {
        public static void LogException(Exception e)
        {
            Console.Error.WriteLine(e);
        }
    }
}
