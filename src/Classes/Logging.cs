/*
 * Writes exception and warning details to the console and reports exceptions to App Center Crashes
 * through TrackError. The exception overloads first print any parameters, then the exception's
 * message, then each inner exception's message in turn. The general overload hands an exception
 * whose exact type is AggregateException to the aggregate overload. WriteWarningLog only writes to
 * the console and reports nothing.
 */
using Microsoft.AppCenter.Crashes;
using System;

namespace ElneVik.Classes
{
    public class Logging
    {
        public static void WriteExceptionLogging(string exceptionTitle, Exception ex, string[] parameters = null)
        {
            var exText = string.Empty;
            if (parameters != null)
            {
                foreach (var item in parameters)
                {
                    Console.WriteLine(item);
                    exText += item + ";";
                }
            }

            Console.WriteLine(exceptionTitle + ":" + ex.Message);
            exText += ex.Message + ";";
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                Console.WriteLine(ex.Message);
                exText += ex.Message + ";";
            }

            // The loop reassigns ex while walking the chain, so TrackError receives the innermost
            // exception, not the one passed in. When there is no inner exception, they are the
            // same object.
            Crashes.TrackError(ex);
        }

        //Logging an Aggregate Exception
        public static void WriteExceptionLogging(System.AggregateException exceptions, string[] parameters = null)
        {
            // Each inner exception is reported separately, as itself, and the parameters are
            // printed again for each one. An aggregate with no inner exceptions prints and reports
            // nothing.
            foreach (var item in exceptions.InnerExceptions)
            {
                var exText = string.Empty;
                if (parameters != null)
                {
                    foreach (var itemparam in parameters)
                    {
                        Console.WriteLine(itemparam);
                        exText += itemparam + ";";
                    }
                }

                Console.WriteLine(item.Message);
                var ex = item.InnerException;
                while (ex != null)
                {
                    Console.WriteLine(ex.Message);
                    exText += ex.Message + ";";
                    ex = ex.InnerException;
                }

                Crashes.TrackError(item);
            }
        }

        public static void WriteExceptionLogging(Exception ex, string[] parameters = null)
        {
            // This is an exact type test, so a class derived from AggregateException fails it and
            // is logged as a single exception.
            if (ex.GetType() == typeof(AggregateException))
            {
                WriteExceptionLogging((AggregateException)ex, parameters);
                return;
            }

            var exText = string.Empty;
            if (parameters != null)
            {
                foreach (var item in parameters)
                {
                    Console.WriteLine(item);
                    exText += item + ";";
                }
            }

            Console.WriteLine(ex.Message);
            // As in the first overload, the loop leaves ex at the innermost exception, and that is
            // the one reported.
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                Console.WriteLine(ex.Message);
                exText += ex.Message + ";";
            }

            Crashes.TrackError(ex);

        }
        public static void WriteWarningLog(string warningMessage, string[] parameters = null)
        {
            Console.WriteLine(warningMessage);
            var logmessage = warningMessage + ";";

            if (parameters != null)
            {
                foreach (var item in parameters)
                {
                    Console.WriteLine(item);
                    logmessage += item + ";";
                }
            }
        }
    }
}
