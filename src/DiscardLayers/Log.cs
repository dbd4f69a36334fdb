/*
 * Appends plain-text log entries to one file per calendar day, named from the unpadded month, day
 * and year. The lowercase pair logmessage and logerror write under a "log" folder beside the
 * executing assembly, the capitalised pair LogMessage and LogError under "logs", while Writelog
 * writes bare lines in the process's current directory. The four paired methods each open the
 * day's file for append, write a timestamped block ending in a dashed separator, then close it.
 * Failures in logmessage are handed to logerror, which swallows its own; the capitalised pair
 * report theirs to Karomi.Util.Log.Debug.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Karomi.Util;
using System.IO;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Reflection;


namespace DiscardLayers
{
    public class Log
    {
        /// <summary>
        /// Resolved once, when the class is first used, to the "logs" folder next to the assembly
        /// file, ending in a backslash; LogMessage and LogError write here.
        /// </summary>
        private static string LogFilePath = Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName + "\\logs\\";

        /// <summary>
        /// Same base as LogFilePath but the "log" folder, used only by logmessage and logerror;
        /// neither folder is created by this class.
        /// </summary>
        private static string logfilepath = Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName + "\\log\\";

        /// <summary>
        /// Every member is static, so an instance carries no state.
        /// </summary>
        public Log()
        {

        }

        /// <summary>
        /// Writes strmsg as one line with no timestamp or separator; since path is empty the file
        /// name is relative and resolves against the current working directory, not either log
        /// folder.
        /// </summary>
        public static int Writelog(string strmsg)
        {
            int result = -1;
            var path = "";
            // Month, day and year are joined without zero padding, so month 3 and day 5 give a
            // name beginning "3-5-"; every method here names its file this way.
            string filename = System.DateTime.Now.Month + "-" + System.DateTime.Now.Day + "-" + System.DateTime.Now.Year;

            // There is no try block, so a failure to open or write reaches the caller as an
            // exception.
            StreamWriter sw = new StreamWriter(path + filename + ".log", true);
            sw.WriteLine(strmsg);
            sw.Close();

            // The -1 set above is overwritten before any return, so the method only returns 0.
            result = 0;
            return result;
        }

        public static void logmessage(string str_message)
        {
            string str_strFileName = "";
            string filename = "";

            try
            {
                filename = System.DateTime.Now.Month + "-" + System.DateTime.Now.Day + "-" + System.DateTime.Now.Year;

                 str_strFileName = logfilepath + "\\" + filename + ".log";
                // Both branches append, so a day's file is never truncated, even when another
                // writer created it in between. Both branches write the same entry layout.
                if (File.Exists(str_strFileName))
                {

                    StreamWriter sw = new StreamWriter(str_strFileName, true);
                    // Timestamp line uses the current culture's long date and long time formats;
                    // the blank line and dashed separator divide consecutive entries.
                    sw.WriteLine("Date and Time\t\t==" + System.DateTime.Now.ToLongDateString() + "  " + System.DateTime.Now.ToLongTimeString());
                    sw.WriteLine(str_message);
                    sw.WriteLine();
                    sw.WriteLine("----------------------------------------------------------------");
                    sw.Close();

                }
                else
                {

                    // StreamWriter does not create missing directories. If the "log" folder is
                    // absent it throws, and the entry goes to logerror instead.
                    StreamWriter sw = new StreamWriter(str_strFileName, true);
                    sw.WriteLine("Date and Time\t\t==" + System.DateTime.Now.ToLongDateString() + "  " + System.DateTime.Now.ToLongTimeString());
                    sw.WriteLine(str_message);
                    sw.WriteLine();
                    sw.WriteLine("----------------------------------------------------------------");
                    sw.Close();
                }
            }
            catch (Exception ex)
            {

                // The original message is not kept; logerror receives the write failure with an
                // empty message.
                logerror(ex, "");
            }
        }
        public static void logerror(System.Exception obj_exception, string str_message)
        {
            // Thread aborts are dropped with nothing written.
            if (obj_exception is System.Threading.ThreadAbortException)
            {
                return;
            }
            try
            {
                string filename = System.DateTime.Now.Month + "-" + System.DateTime.Now.Day + "-" + System.DateTime.Now.Year;
                // No extra backslash is inserted here, unlike logmessage; the field already ends
                // with one.
                string str_strFileName = logfilepath + filename + ".log";
                if (File.Exists(str_strFileName))
                {

                    StreamWriter sw = new StreamWriter(str_strFileName, true);
                    sw.WriteLine("Date and Time\t\t==" + System.DateTime.Now.ToLongDateString() + "  " + System.DateTime.Now.ToLongTimeString());
                    // Values are joined by string concatenation, so a null Source, TargetSite,
                    // HelpLink or InnerException prints as empty; InnerException is written
                    // through its ToString, which includes its own message and stack trace.
                    sw.WriteLine("Error Message\t\t==" + obj_exception.Message);
                    sw.WriteLine("Stack Trace\t\t==" + obj_exception.StackTrace);
                    sw.WriteLine("Error Source\t\t==" + obj_exception.Source);
                    sw.WriteLine("Target Site\t\t==" + obj_exception.TargetSite);
                    sw.WriteLine("Help Link\t\t\t==" + obj_exception.HelpLink);
                    // Despite the label, this line holds whatever str_message the caller passed,
                    // which is empty when the call comes from logmessage.
                    sw.WriteLine("SQL Statement\t\t\t==" + str_message);
                    sw.WriteLine("Inner Exceptionkaromi\t==" + obj_exception.InnerException);
                    sw.WriteLine();
                    sw.WriteLine("----------------------------------------------------------------");
                    sw.Close();

                }
                else
                {

                    StreamWriter sw = new StreamWriter(str_strFileName, true);
                    sw.WriteLine("Date and Time\t\t==" + System.DateTime.Now.ToLongDateString() + "  " + System.DateTime.Now.ToLongTimeString());
                    sw.WriteLine("Error Message\t\t==" + obj_exception.Message);
                    sw.WriteLine("Stack Trace\t\t==" + obj_exception.StackTrace);
                    sw.WriteLine("Error Source\t\t==" + obj_exception.Source);
                    sw.WriteLine("Target Site\t\t==" + obj_exception.TargetSite);
                    sw.WriteLine("Help Link\t\t\t==" + obj_exception.HelpLink);
                    sw.WriteLine("SQL Statement\t\t\t==" + str_message);
                    sw.WriteLine("Inner Exceptionkaromi\t==" + obj_exception.InnerException);
                    sw.WriteLine();
                    sw.WriteLine("----------------------------------------------------------------");
                    sw.Close();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Log method to write Custom Message
        /// </summary>
        public static void LogMessage(string Message)
        {
            string filename = string.Empty;
            string str_strFileName = string.Empty;
            filename = System.DateTime.Now.Month + "-" + System.DateTime.Now.Day + "-" + System.DateTime.Now.Year;
            // Same naming as logmessage, but under the logs folder; the path is built outside the
            // try, from values that do not depend on the file system.
            str_strFileName = LogFilePath + "\\" + filename + ".log";
            try
            {
                // Both branches append the same block, so the check does not change what is
                // written.
                if (File.Exists(str_strFileName))
                {
                    StreamWriter sw = new StreamWriter(str_strFileName, true);
                    sw.WriteLine("Date and Time\t\t==" + System.DateTime.Now.ToLongDateString() + "  " + System.DateTime.Now.ToLongTimeString());
                    sw.WriteLine(Message);
                    sw.WriteLine();
                    sw.WriteLine("----------------------------------------------------------------");
                    sw.Flush();
                    sw.Close();
                    sw = null;

                }
                else
                {

                    StreamWriter sw = new StreamWriter(str_strFileName, true);
                    sw.WriteLine("Date and Time\t\t==" + System.DateTime.Now.ToLongDateString() + "  " + System.DateTime.Now.ToLongTimeString());
                    sw.WriteLine(Message);
                    sw.WriteLine();
                    sw.WriteLine("----------------------------------------------------------------");
                    sw.Flush();
                    sw.Close();
                    sw = null;
                }
            }
            catch (Exception ex)
            {
                // Only the failure's message reaches Karomi.Util.Log.Debug, after a fixed prefix;
                // the entry that could not be written is not passed on and nothing is rethrown.
                Karomi.Util.Log.Debug(" Error in ArtworkContentService.Log.LogMessage " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Log method to write Error message
        /// </summary>
        public static void LogError(System.Exception obj_exception, string Message)
        {
            // Thread aborts are skipped exactly as in logerror; the entry written below matches
            // logerror's layout line for line.
            if (obj_exception is System.Threading.ThreadAbortException)
            {
                return;
            }
            try
            {
                string filename = System.DateTime.Now.Month + "-" + System.DateTime.Now.Day + "-" + System.DateTime.Now.Year;
                // Written to the logs folder rather than the log folder used by logerror.
                string str_strFileName = LogFilePath + filename + ".log";
                if (File.Exists(str_strFileName))
                {

                    StreamWriter sw = new StreamWriter(str_strFileName, true);
                    sw.WriteLine("Date and Time\t\t==" + System.DateTime.Now.ToLongDateString() + "  " + System.DateTime.Now.ToLongTimeString());
                    sw.WriteLine("Error Message\t\t==" + obj_exception.Message);
                    sw.WriteLine("Stack Trace\t\t==" + obj_exception.StackTrace);
                    sw.WriteLine("Error Source\t\t==" + obj_exception.Source);
                    sw.WriteLine("Target Site\t\t==" + obj_exception.TargetSite);
                    sw.WriteLine("Help Link\t\t\t==" + obj_exception.HelpLink);
                    sw.WriteLine("SQL Statement\t\t\t==" + Message);
                    sw.WriteLine("Inner Exceptionkaromi\t==" + obj_exception.InnerException);
                    sw.WriteLine();
                    sw.WriteLine("----------------------------------------------------------------");
                    sw.Close();

                }
                else
                {

                    StreamWriter sw = new StreamWriter(str_strFileName, true);
                    sw.WriteLine("Date and Time\t\t==" + System.DateTime.Now.ToLongDateString() + "  " + System.DateTime.Now.ToLongTimeString());
                    sw.WriteLine("Error Message\t\t==" + obj_exception.Message);
                    sw.WriteLine("Stack Trace\t\t==" + obj_exception.StackTrace);
                    sw.WriteLine("Error Source\t\t==" + obj_exception.Source);
                    sw.WriteLine("Target Site\t\t==" + obj_exception.TargetSite);
                    sw.WriteLine("Help Link\t\t\t==" + obj_exception.HelpLink);
                    sw.WriteLine("SQL Statement\t\t\t==" + Message);
                    sw.WriteLine("Inner Exceptionkaromi\t==" + obj_exception.InnerException);
                    sw.WriteLine();
                    sw.WriteLine("----------------------------------------------------------------");
                    sw.Close();
                }
            }
            catch (System.Exception ex)
            {
                // Only the write failure's message is reported; the exception being logged is not
                // included.
                Karomi.Util.Log.Debug(" Error in ArtworkContentService.Log.LogError " + ex.Message.ToString());
            }
        }


    }
}
