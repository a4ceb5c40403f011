/*
 * Turns exceptions into text for logs. GetInnerMessages gives a short list of messages, while
 * BuildErrorReport builds a multi-line report with location, message, stack trace, loader errors,
 * nested messages and an optional note. Both do their work inside a CultureScope that is disposed
 * when the text is returned.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Routing
{
    internal class ExceptionFormatter
    {
        /// <summary>
        /// Concatenates all inner exceptions together.
        /// </summary>
        public static string GetInnerMessages(Exception e)
        {
            using (new CultureScope())
            {
                // For an aggregate, flattening lifts the children of nested aggregates to one
                // level. The walk then follows the InnerException chain from the first of them,
                // one message per line, so a plain exception returns just its own Message.
                if (e is AggregateException)
                {
                    var aggEx = (((AggregateException)e)).Flatten();
                    var results = new StringBuilder();
                    var innerEx = aggEx.InnerException;
                    while (innerEx != null)
                    {
                        results.AppendLine(innerEx.Message);
                        innerEx = innerEx.InnerException;
                    }
                    return results.ToString();
                }
                return e.Message;
            }
        }

        public static string BuildErrorReport( Exception ex, string appAndMemberNames="", string msg="")
        {
            using (new CultureScope())
            {
                StringBuilder sb = new StringBuilder();

                // Empty location or note parts are left out instead of printing bare labels.
                if (!string.IsNullOrEmpty(appAndMemberNames))
                    sb.AppendLine("Exception in:" + appAndMemberNames);
                sb.AppendLine("Exception Message:" + ex.Message);
                sb.AppendLine("Exception Stack Trace:" + ex.StackTrace);

                // Log additional loader exceptions. This helps find the cause of missing assemblies and 'ReflectionTypeLoadExceptions'.
                if (ex is ReflectionTypeLoadException)
                {
                    // Each loader exception message is written on its own indented line.
                    var loaderExceptions = (ex as ReflectionTypeLoadException).LoaderExceptions;
                    sb.AppendLine("   Loader Exceptions:");
                    foreach (var loadEx in loaderExceptions)
                    {
                        sb.AppendLine("   " + loadEx.Message);
                    }
                }
                // Aggregate exceptions.
                if (ex is AggregateException)
                {
                    var aggEx = (AggregateException)ex;
                    var flatAggEx = aggEx.Flatten();
                    sb.AppendLine(">   Aggregated Exceptions:");
                    // Iterates the unflattened InnerExceptions, so a nested aggregate appears as
                    // one entry, and its own InnerException chain is then walked.
                    foreach (var aggregatedEx in aggEx.InnerExceptions)
                    {
                        sb.AppendLine("   " + aggregatedEx.Message);
                        // Some aggregate exceptions have quite nested inner exceptions as well.
                        var innerEx = aggregatedEx.InnerException;
                        // Messages further down each chain are written without indentation.
                        while (innerEx != null)
                        {
                            sb.AppendLine(innerEx.Message);
                            innerEx = innerEx.InnerException;
                        }
                    }
                }
                else if (ex.InnerException != null)
                {
                    // A non-aggregate exception gets its whole InnerException chain, outermost
                    // first.
                    var innerEx = ex.InnerException;
                    while (innerEx != null)
                    {
                        sb.AppendLine(innerEx.Message);
                        innerEx = innerEx.InnerException;
                    }
                }

                if (!string.IsNullOrEmpty(msg))
                    sb.AppendLine("Msg:" + msg);
                // A blank line ends each report so that consecutive reports stay apart.
                sb.AppendLine("");

                return sb.ToString();
            }
        }
    }
}
