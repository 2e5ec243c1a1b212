// Stands in for the maker's BasicUtils library: only the members the program uses.
using System;
using System.Collections.Generic;

namespace BasicUtils
{
    public static class ExceptionProcessing
    {
        /// <summary>
        /// The message of the exception and of each inner exception, one per line, so the real
        /// cause that Entity Framework wraps is shown. A null exception gives an empty text.
        /// </summary>
        public static string ExtractMessage(Exception exception)
        {
            var poruke = new List<string>();

            for (var e = exception; e != null; e = e.InnerException)
            {
                poruke.Add(e.Message);
            }

            return string.Join("\n", poruke);
        }
    }
}
