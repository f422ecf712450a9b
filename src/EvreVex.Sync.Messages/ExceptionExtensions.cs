using System;
using System.Text;

namespace EvreVex.Sync.Messages
{
    internal static class ExceptionExtensions
    {
        /// <summary>
        ///     Used to flatten out nested exceptions and inner exceptions to
        ///     be returned through various channels.  Also will be used at some
        ///     point to append additional details to the exception being
        ///     propagated around the system.
        /// </summary>
        /// <param name="exception">The exception to "displayify"</param>
        /// <returns>A string representation of the exception.</returns>
        public static string ToDisplayableString(this Exception exception)
        {
            StringBuilder builder = new StringBuilder();
            // Declared as null first so the lambda can call itself. C# rejects a lambda that reads
            // its own variable inside that variable's initializer.
            Action<Exception> walk = null;

            walk = (e) =>
            {
                // A null exception adds nothing, so a null argument yields an empty string.
                if (e == null) return;

                builder.AppendLine("► " + e.Message);

                // An AggregateException's InnerException is the first of its InnerExceptions, so
                // walking only the list avoids listing that one twice. Example: an aggregate
                // "outer" holding "a" and "b" gives three lines: "► outer", "► a", "► b".
                if (e is AggregateException)
                {
                    foreach (var innerException in ((AggregateException)e).InnerExceptions)
                    {
                        walk(innerException);
                    }
                }
                else
                {
                    walk(e.InnerException);
                }
            };
            walk(exception);
            return builder.ToString();
        }
    }
}
