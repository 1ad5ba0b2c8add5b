using System;
using UnityEngine;

namespace OfficePlanner
{
    /// <summary>
    /// Bookkeeping of the text caret the client draws itself (the skin's own caret is clear):
    /// its colour, the focused control, how often it was drawn or skipped, and how often a
    /// caret update that threw was repaired.
    /// </summary>
    internal static class Caret
    {
        public static int drawn, skipped, repaired;
        public static Color color;
        public static string focusName = "";

        /// <summary>Runs the caret update; when it throws, counts a repair and gives the fallback.</summary>
        public static T Safe<T>(Func<T> run, T fallback)
        {
            try { return run(); }
            catch (Exception) { repaired++; return fallback; }
        }
    }
}
