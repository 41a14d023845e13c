// Stands in for the ET framework's logger: writes errors to standard error.
using System;

namespace ETModel
{
    public static partial class Log
    {
        public static void Error(string msg)
        {
            Console.Error.WriteLine(msg);
        }

        public static void Error(Exception e)
        {
            Error(e.ToString());
        }
    }
}
