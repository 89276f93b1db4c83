/*
 * Prints an exception to standard error as sender type, exception type and message, joined by ":
 * ".
 */
using System;

namespace QuaneRen.Globals
{
    public static class Log
    {
        public static void Write(Exception exp, object sender)
        {
            // GetType is called on sender, so a null sender throws here.
            Console.Error.WriteLine("{0}: {1}: {2}", sender.GetType().FullName, exp.GetType().FullName, exp.Message);
        }
    }
}
