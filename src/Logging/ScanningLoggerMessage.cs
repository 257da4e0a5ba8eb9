/*
 * One row of the scanning CSV log. The constructor copies the identifying fields from the
 * intercepted message, and those keep private setters; the loggers fill the remaining columns,
 * such as verdicts, timing, action and handler, after construction. Column position follows each
 * CsvColumn SortOrder, not declaration order.
 */
using System;
using Enterprise.Common;
using Enterprise.Logging.CsvFileLogger;

namespace BusinessRules.Scanning.Logging
{
    [NullIsOkForMembers]
    public sealed class ScanningLoggerMessage
    {
        public ScanningLoggerMessage(InterceptorContext.IMessage message)
        {
            MessageId = message.MessageId;
            From = message.From;
            Size = message.Size;
            Subject = message.Subject;
            SubmitTime = message.SubmitTime;
            To = message.To;
            Cc = message.Cc;
            // The interceptor type is stored as its enum name.
            InterceptorName = message.InterceptorType.ToString();
            Path = message.Path;
            DeliveryTime = message.DeliveryTime;
        }

        /// <summary>
        /// Stored as text already formatted by TimeFormattingUtils rather than as a DateTime;
        /// ScanningTime is handled the same way.
        /// </summary>
        [CsvColumn(SortOrder = 1, Caption = "UTC time")]
        public string ProcessingUtcTime { get; set; }

        [CsvColumn(SortOrder = 2, Caption = "Duration")]
        public string ScanningTime { get; set; }

        [CsvColumn(SortOrder = 3, Caption = "Message Id")]
        public string MessageId { get; private set; }

        [CsvColumn(SortOrder = 4, Caption = "From")]
        public string From { get; private set; }

        [CsvColumn(SortOrder = 5, Caption = "To")]
        public string To { get; private set; }

        [CsvColumn(SortOrder = 6, Caption = "Cc")]
        public string Cc { get; private set; }

        [CsvColumn(SortOrder = 7, Caption = "Subject")]
        public string Subject { get; private set; }

        [CsvColumn(SortOrder = 8, Caption = "Message Size")]
        public long Size { get; private set; }

        /// <summary>
        /// Verdict is the original scan verdict; ProductVerdict, the last column, holds the
        /// override when one was given.
        /// </summary>
        [CsvColumn(SortOrder = 9, Caption = "Verdict")]
        public string Verdict { get; set; }

        [CsvColumn(SortOrder = 10, Caption = "Verdict Name")]
        public string VerdictName { get; set; }

        [CsvColumn(SortOrder = 11, Caption = "File name")]
        public string FileName { get; set; }

        /// <summary>
        /// Sort orders jump from 11 to 120 and then mostly step by 10 with some values skipped, so
        /// a new column needs an unused value that places it between its intended neighbours.
        /// </summary>
        [CsvColumn(SortOrder = 120, Caption = "Submit time")]
        public DateTime SubmitTime { get; private set; }

        [CsvColumn(SortOrder = 125, Caption = "Delivery time")]
        public DateTime DeliveryTime { get; private set; }

        [CsvColumn(SortOrder = 130, Caption = "Interceptor")]
        public string InterceptorName { get; private set; }

        [CsvColumn(SortOrder = 140, Caption = "Handler")]
        public string HandlerName { get; set; }

        [CsvColumn(SortOrder = 150, Caption = "Action")]
        public string ActionPerformed { get; set; }

        /// <summary>
        /// Set by the logger subclasses: Email for transport messages, Body or Attachment for Vsapi
        /// parts; GeneralFilterLogger itself leaves the enum default.
        /// </summary>
        [CsvColumn(SortOrder = 160, Caption = "Object type")]
        public ScanningObjectType Type { get; set; }

        /// <summary>
        /// Null when the caller passed no base issue date.
        /// </summary>
        [CsvColumn(SortOrder = 170, Caption = "Base issue date")]
        public DateTime? BaseIssueDate { get; set; }

        [CsvColumn(SortOrder = 180, Caption = "Path")]
        public string Path { get; private set; }

        [CsvColumn(SortOrder = 190, Caption = "Detect Method")]
        public string DetectMethod { get; set; }

        [CsvColumn(SortOrder = 210, Caption = "Sender Type")]
        public string SenderType { get; set; }

        [CsvColumn(SortOrder = 220, Caption = "Scanning Type")]
        public string ScanningType { get; set; }

        [CsvColumn(SortOrder = 230, Caption = "Keywords")]
        public string Keywords { get; set; }

        [CsvColumn(SortOrder = 240, Caption = "Product Verdict")]
        public string ProductVerdict { get; set; }
    }
}
