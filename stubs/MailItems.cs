// Host stand-in for Exchange's mail items: a transport mail item read from an .eml file through
// MimeKit, and a VSAPI item built in code. The real ones are handed in by the Exchange agents.
using System;
using System.IO;
using System.Linq;
using Common.Emailing;
using Enterprise.Common.Mailing;
using MimeKit;

namespace InterceptorContext
{
    public class MailItem : IMessage
    {
        public string Subject { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public string MessageId { get; set; }
        public long Size { get; set; }
        public DateTime SubmitTime { get; set; }
        public DateTime DeliveryTime { get; set; }
        public InterceptorType InterceptorType { get; protected set; }
        public string Path { get; set; }
        public string AllRecipientEmailAddresses { get; set; }
        public MessageHeader[] OriginalHeaders { get; set; } = new MessageHeader[0];
        public MessageHeader[] NewHeaders { get; set; } = new MessageHeader[0];
    }

    public sealed class TransportMailItem : MailItem, ITransportMessage
    {
        private const string SclHeader = "X-MS-Exchange-Organization-SCL";

        private int _scl;

        public TransportMailItem()
        {
            InterceptorType = InterceptorType.Transport;
        }

        /// <summary>
        /// The parsed message, for a host that needs its body.
        /// </summary>
        public MimeMessage Mime { get; private set; }

        public static TransportMailItem Load(string path)
        {
            var mime = MimeMessage.Load(path);
            var sclHeader = mime.Headers[SclHeader];

            return new TransportMailItem
            {
                Mime = mime,
                Path = path,
                Size = new FileInfo(path).Length,
                Subject = mime.Subject ?? string.Empty,
                From = mime.From.Mailboxes.Select(mailbox => mailbox.Address).FirstOrDefault(),
                To = mime.To.Mailboxes.Select(mailbox => mailbox.Address).JoinEmails(),
                Cc = mime.Cc.Mailboxes.Select(mailbox => mailbox.Address).JoinEmails(),
                AllRecipientEmailAddresses = mime.To.Mailboxes.Concat(mime.Cc.Mailboxes).Concat(mime.Bcc.Mailboxes).Select(mailbox => mailbox.Address).JoinEmails(),
                MessageId = mime.MessageId,
                SubmitTime = mime.Date.UtcDateTime,
                DeliveryTime = DateTime.UtcNow,
                OriginalHeaders = mime.Headers.Select(header => new MessageHeader(header.Field, header.Value)).ToArray(),
                _scl = sclHeader == null ? 0 : int.Parse(sclHeader)
            };
        }

        public int GetScl()
        {
            return _scl;
        }

        public void SetScl(int scl)
        {
            _scl = scl;
        }
    }

    public sealed class VsapiMailItem : MailItem, IVsapiMessage
    {
        public VsapiMailItem()
        {
            InterceptorType = InterceptorType.Vsapi;
        }

        public MessagePartType PartType { get; set; }
    }
}
