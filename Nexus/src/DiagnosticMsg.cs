/*
 * Carries one diagnostic entry: a message, a severity (Warning unless given), a UTC creation time
 * and, when an exception is supplied, a one-line description of it plus its stack trace. Both
 * shorter constructors chain into the three-argument one, which alone fills MessageException and
 * StackTrace. It does so through GetExceptionMessage, which writes source, type and message,
 * appends fields specific to the exception's type and then recurses into the inner exception.
 * GetExceptionMessage catches its own formatting failures and returns whatever text it built.
 * ToString yields only the message text, and Offset gives the local zone offset in whole hours.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Messaging;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace Nexus
{
    /// Diagnotic message class
    public class DiagnosticMsg
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticMsg"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public DiagnosticMsg(string message) : this(MsgType.Warning, message, null)
        {
        }

        /// <summary>
        /// Gets the exception message.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>the exception message</returns>
        private static string GetExceptionMessage(Exception exception)
        {
            // Null yields empty text; the constructor only calls this with a non-null exception,
            // and the inner recursion below only with a non-null inner exception.
            if (exception == null)
            {
                return string.Empty;
            }
            var sb = new StringBuilder();
            try
            {
                // Output begins as "Source: Full.Type.Name: Message". Most branches compare this
                // exact runtime type, so an exception derived from a listed type gets only that
                // common part.
                var excType = exception.GetType();
                sb.Append(exception.Source);
                sb.Append(": ");
                sb.Append(excType);
                sb.Append(": ");
                sb.Append(exception.Message);
                // Because the comparison is exact, ArgumentNullException and
                // ArgumentOutOfRangeException, both derived from ArgumentException, need branches
                // of their own.
                if (excType == typeof(ArgumentException))
                {
                    var ae = (ArgumentException)exception;
                    sb.Append(" Param=");
                    sb.Append(ae.ParamName);
                }
                else if (excType == typeof(ArgumentNullException))
                {
                    var ane = (ArgumentNullException)exception;
                    sb.Append(" Param=");
                    sb.Append(ane.ParamName);
                }
                else if (excType == typeof(ArgumentOutOfRangeException))
                {
                    var aore = (ArgumentOutOfRangeException)exception;
                    sb.Append(" Param=");
                    sb.Append(aore.ParamName);
                    // ActualValue follows ParamName with no separator, and a null ActualValue
                    // appends nothing.
                    sb.Append(aore.ActualValue);
                }
                else if (excType == typeof(ModBusException)) // not a real .Net exception type 
                {
                    var mbe = (ModBusException)exception;
                    sb.Append(" Error=");
                    sb.Append(mbe.Error.ToString(CultureInfo.InvariantCulture));
                }
                else if (excType == typeof(NotFiniteNumberException))
                {
                    var nfne = (NotFiniteNumberException)exception;
                    sb.Append(" OffendingNumber=");
                    sb.Append(nfne.OffendingNumber.ToString(CultureInfo.InvariantCulture));
                }
                else if (excType == typeof(ObjectDisposedException))
                {
                    var ode = (ObjectDisposedException)exception;
                    sb.Append(" ObjectName=");
                    sb.Append(ode.ObjectName);
                }
                else if (exception is TypeInitializationException)
                {
                    // This branch, like the DBConcurrencyException and SqlException branches,
                    // tests with 'is', so subclasses of these types match as well.
                    var tie = (TypeInitializationException)exception;
                    sb.Append(" TypeName=");
                    sb.Append(tie.TypeName);
                }
                else if (excType == typeof(TypeLoadException))
                {
                    var tle = (TypeLoadException)exception;
                    sb.Append(" TypeName=");
                    sb.Append(tle.TypeName);
                }
                else if (excType == typeof(InvalidEnumArgumentException))
                {
                    var ieae = (InvalidEnumArgumentException)exception;
                    sb.Append(" ParamName=");
                    sb.Append(ieae.ParamName);
                }
                else if (excType == typeof(LicenseException))
                {
                    var le = (LicenseException)exception;
                    sb.Append(" LicensedType=");
                    sb.Append(le.LicensedType);
                }
                else if (excType == typeof(System.ComponentModel.Win32Exception))
                {
                    var we = (System.ComponentModel.Win32Exception)exception;
                    sb.Append(" ErrorCode=");
                    sb.Append(we.ErrorCode.ToString(CultureInfo.InvariantCulture));
                    sb.Append(" NativeErrorCode=");
                    sb.Append(we.NativeErrorCode.ToString(CultureInfo.InvariantCulture));
                }
                else if (exception is DBConcurrencyException)
                {
                    var dce = (DBConcurrencyException)exception;
                    sb.Append(" ItemArray=");
                    // Lists every value of the failing row, each followed by a comma; if Row is
                    // null, the exception lands in the catch below with the text built so far
                    // kept.
                    foreach (var item in dce.Row.ItemArray)
                    {
                        sb.Append(item);
                        sb.Append(",");
                    }
                }
                else if (excType == typeof(TypedDataSetGeneratorException))
                {
                    var tdsge = (TypedDataSetGeneratorException)exception;
                    sb.Append(" ErrorList=");
                    foreach (var item in tdsge.ErrorList)
                    {
                        sb.Append(item);
                    }
                }
                else if (exception is SqlException)
                {
                    var se = (SqlException)exception;
                    sb.Append(" Class=");
                    sb.Append(se.Class.ToString(CultureInfo.InvariantCulture));
                    sb.Append(" Errors=");
                    // Every error message in the collection is listed, each followed by a comma,
                    // before the single values the exception reports.
                    foreach (SqlError item in se.Errors)
                    {
                        sb.Append(item.Message);
                        sb.Append(",");
                    }
                    sb.Append(" LineNumber=");
                    sb.Append(se.LineNumber.ToString(CultureInfo.InvariantCulture));
                    sb.Append(" Number=");
                    sb.Append(se.Number.ToString(CultureInfo.InvariantCulture));
                    sb.Append(" Procedure=");
                    sb.Append(se.Procedure);
                    sb.Append(" Server=");
                    sb.Append(se.Server);
                    sb.Append(" State=");
                    sb.Append(se.State.ToString(CultureInfo.InvariantCulture));
                }
                /***  I / O  ***/
                else if (excType == typeof(FileLoadException))
                {
                    // FusionLog adds the assembly-binding log text when one was recorded, and
                    // nothing when it is null.
                    var fle = (FileLoadException)exception;
                    sb.Append(" FileName=");
                    sb.Append(fle.FileName);
                    sb.Append(" FusionLog=");
                    sb.Append(fle.FusionLog);
                }
                else if (excType == typeof(FileNotFoundException))
                {
                    var fne = (FileNotFoundException)exception;
                    sb.Append(" FileName=");
                    sb.Append(fne.FileName);
                    sb.Append(" FusionLog=");
                    sb.Append(fne.FusionLog);
                }
                else if (excType == typeof(MessageQueueException))
                {
                    var mqe = (MessageQueueException)exception;
                    sb.Append(" MessageQueueErrorCode=");
                    sb.Append(mqe.MessageQueueErrorCode.ToString());
                    sb.Append(" ErrorCode=");
                    sb.Append(mqe.ErrorCode.ToString(CultureInfo.InvariantCulture));
                }
                /***  networking  ***/
                else if (excType == typeof(WebException))
                {
                    var we = (WebException)exception;
                    sb.Append(" Status=");
                    sb.Append(we.Status.ToString());
                    // Only a protocol error carries the HTTP response. The cast expects an
                    // HttpWebResponse, and any exception from it or from a missing response falls
                    // to the catch below, keeping the text built so far.
                    if (we.Status == WebExceptionStatus.ProtocolError)
                    {
                        var response = (HttpWebResponse)we.Response;
                        sb.Append(" StatusCode=");
                        sb.Append(response.StatusCode.ToString());
                        sb.Append(" StatusDescription=");
                        sb.Append(response.StatusDescription);
                    }
                }
                else if (excType == typeof(SocketException))
                {
                    var se = (SocketException)exception;
                    sb.Append(" ErrorCode=");
                    sb.Append(se.ErrorCode.ToString(CultureInfo.InvariantCulture));
                    try
                    {
                        // Casting an int to an enum does not validate it, so a code with no named
                        // SocketError member prints as its digits.
                        var socketErrorCode = (SocketError)se.ErrorCode;
                        sb.Append(" ");
                        sb.Append(socketErrorCode.ToString());
                    }
                    catch
                    {
                    }
                    sb.Append(" NativeErrorCode=");
                    sb.Append(se.NativeErrorCode.ToString(CultureInfo.InvariantCulture));
                    try
                    {
                        // Same naming step for the native code, guarded the same way.
                        var socketErrorCode = (SocketError)se.NativeErrorCode;
                        sb.Append(" ");
                        sb.Append(socketErrorCode.ToString());
                    }
                    catch
                    {
                    }
                }
                else if (excType == typeof(COMException))
                {
                    // COMException derives from ExternalException; with exact type matching each
                    // needs its own branch, and other ExternalException subclasses get neither.
                    var cex = (COMException)exception;
                    sb.Append(" ErrorCode=");
                    sb.Append(cex.ErrorCode.ToString(CultureInfo.InvariantCulture));
                }
                else if (excType == typeof(ExternalException))
                {
                    var eex = (ExternalException)exception;
                    sb.Append(" ErrorCode=");
                    sb.Append(eex.ErrorCode.ToString(CultureInfo.InvariantCulture));
                }
                // Runs after whichever branch applied. Each nested level is appended in turn, e.g.
                // A wrapping B wrapping C gives "A…: Inner=B…: Inner=C…".
                if (exception.InnerException != null)
                {
                    sb.Append(": Inner=");
                    sb.Append(GetExceptionMessage(exception.InnerException));
                }
            }
            catch (Exception e)
            {
                // A failure during formatting keeps the text already built and adds a marker with
                // the failure's message. The nested catch stops even that step from escaping.
                try
                {
                    sb.Append("!!!EXCEPTION:");
                    sb.Append(e.Message);
                }
                catch
                {
                }
            }
            // Never null: at worst the partial or empty builder contents.
            return sb.ToString();
        }

        /// Initializes a new instance of the <see cref="DiagnosticMsg"/> class.
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public DiagnosticMsg(string message, Exception exception) : this(MsgType.Warning, message, exception)
        {
        }

        /// <summary>
        /// Gets the time.
        /// </summary>
        /// <value>The time.</value>
        public DateTime DateTime { get; } = DateTime.UtcNow;

        /// <summary>
        /// Gets the exception message.
        /// </summary>
        /// <value>The exception message.</value>
        public string MessageException { get; } = string.Empty;

        /// <summary>
        /// Gets the stack trace.
        /// </summary>
        /// <value>The stack trace.</value>
        public string StackTrace { get; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticMsg"/> class.
        /// <param name="msgType">Type of the MSG.</param>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public DiagnosticMsg(MsgType msgType, string message, Exception exception = null)
        {
            Type = msgType;
            Message = message;
            // Without an exception, MessageException and StackTrace keep their empty-string
            // initial values. With one, StackTrace is null if that exception was never thrown.
            if (exception != null)
            {
                MessageException = GetExceptionMessage(exception);
                StackTrace = exception.StackTrace;
            }
        }

        /// <summary>
        /// Gets the offset.
        /// </summary>
        /// <value>The offset.</value>
        [CLSCompliant(false)]
        public sbyte Offset
        {
            get
            {
                // DateTime holds UTC, so local minus UTC is the zone offset in force at that
                // moment, e.g. UTC-5 gives -5. Math.Round's default half-to-even rule turns +5:30
                // into 6 and +4:30 into 4.
                var time = DateTime.ToLocalTime() - DateTime;
                return (sbyte)Math.Round(time.TotalHours, 0);
            }
        }

        /// <summary>
        /// Gets the Message.
        /// </summary>
        /// <value>The Message.</value>
        public string Message { get; }

        /// <summary>
        /// Gets or sets the type of message.
        /// </summary>
        /// <value>The message type.</value>
        public MsgType Type { get; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Only the message text is returned, so anything that shows the object as text omits
            // the type, time and exception details.
            return this.Message;
        }
    }
}
