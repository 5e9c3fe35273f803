/*
 * Writes indented, time-stamped trace lines under the category TorbeLor. MethStart and MethEnd go
 * in pairs around a method, and the shared depth counter indents everything logged between them.
 */
using System;
using System.Diagnostics;

namespace DorbeRixLibraries
{
    /// <summary>
    /// Trace log of the add-in: method entries and exits, and named values.
    /// </summary>
    public static class DebugManager
    {
        private static int depth;

        public static void MethStart(string methodName)
        {
            Write("> " + methodName);
            depth++;
        }

        public static void MethEnd(string methodName)
        {
            // Decrementing before writing puts the exit line at the same indent as its entry line.
            // The guard stops an unmatched call from making depth negative, which would make the
            // padding string throw.
            if (depth > 0) depth--;
            Write("< " + methodName);
        }

        public static void VarValue(string name, string value)
        {
            Write(name + " = " + (value ?? "null"));
        }

        private static void Write(string text)
        {
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + new string(' ', depth * 2) + text, "TorbeLor");
        }
    }
}
