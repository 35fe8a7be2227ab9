/*
 * Walks an exception and its chain of inner exceptions, removing two boilerplate phrases from each
 * message and trimming the end. One method joins the results with newlines; the other collects
 * them into a list. A null source gives an empty string or an empty list.
 */
using System;
using System.Collections.Generic;

namespace Beltaro.FastSeller.Gerador.Util
{
    public static class ExceptionExtension
    {
        public static string GetCompleteExceptionMessage(this Exception source)
        {
            string message = string.Empty;
            // The delegate is declared as null first so the lambda can call itself for the
            // InnerException.
            Action<Exception> concat = null;
            concat = new Action<Exception>(e =>
            {
                if (e != null)
                {
                    // Messages are joined with "\n". An inner message that becomes empty still
                    // adds a newline if text came before it, so "A" then "" gives "A\n".
                    message += (message != string.Empty ? "\n" : "") + e.Message.Replace("An error occurred while executing the command definition.", "").Replace("See the inner exception for details.", "").TrimEnd();
                    concat(e.InnerException);
                }
            });
            concat(source);
            return message;
        }

        public static List<string> GetExceptionMessages(this Exception source)
        {
            return GetExceptionMessages(source, null);
        }


        /// <summary>
        /// Messages that become empty are skipped. When initialMessages is passed, that same list
        /// is appended to and returned rather than a copy.
        /// </summary>
        public static List<string> GetExceptionMessages(this Exception source, List<string> initialMessages = null)
        {
            List<string> messages = new List<string>();
            if (initialMessages != null)
            {
                messages = initialMessages;
            }

            Action<Exception> concat = null;
            concat = new Action<Exception>(e =>
            {
                if (e != null)
                {
                    var message = e.Message.Replace("An error occurred while executing the command definition.", "").Replace("See the inner exception for details.", "").TrimEnd();
                    if (!string.IsNullOrEmpty(message))
                    {
                        messages.Add(message);
                    }
                    concat(e.InnerException);
                }
            });
            concat(source);
            return messages;
        }
    }
}
