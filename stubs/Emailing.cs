// Stands in for the maker's mail helpers (Common.Emailing, Enterprise.Common.Mailing) and its RSA
// signature helper (Common.Helpers). HTML goes to text through HtmlAgilityPack, address lists are
// parsed by MimeKit and signatures are made by System.Security.Cryptography.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using HtmlAgilityPack;
using MimeKit;

namespace Common.Emailing
{
    public sealed class MessageHeader
    {
        public MessageHeader()
        {
        }

        public MessageHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }

    public enum EmailTextFormat
    {
        PlainText,
        Html
    }

    public class EmailTextParser
    {
        private static readonly HashSet<string> BlockElements = new HashSet<string> { "p", "div", "br", "tr", "td", "th", "li", "h1", "h2", "h3", "h4", "h5", "h6" };

        /// <summary>
        /// Plain text is returned as it is; HTML is reduced to its text with entities decoded, and
        /// a line break after each block so that the text of separate blocks does not run together.
        /// </summary>
        public string Parse(string text, EmailTextFormat format)
        {
            if (format != EmailTextFormat.Html)
            {
                return text;
            }

            var document = new HtmlDocument();
            document.LoadHtml(text);
            foreach (var block in document.DocumentNode.Descendants().Where(node => BlockElements.Contains(node.Name)).ToList())
            {
                block.ParentNode.InsertAfter(document.CreateTextNode("\n"), block);
            }

            return HtmlEntity.DeEntitize(document.DocumentNode.InnerText);
        }
    }

    public static class EmailAddressExtensions
    {
        /// <summary>
        /// The part after the last '@'; empty when there is none.
        /// </summary>
        public static string GetDomain(this string address)
        {
            var at = address.LastIndexOf('@');
            return at < 0 ? string.Empty : address.Substring(at + 1);
        }
    }
}

namespace Enterprise.Common.Mailing
{
    public static class EmailListExtensions
    {
        /// <summary>
        /// The bare addresses of an address-list header such as "A &lt;a@x.com&gt;, b@y.com".
        /// </summary>
        public static IEnumerable<string> GetEmails(this string addressList)
        {
            return InternetAddressList.TryParse(addressList ?? string.Empty, out var addresses)
                ? addresses.Mailboxes.Select(mailbox => mailbox.Address)
                : Enumerable.Empty<string>();
        }

        public static string JoinEmails(this IEnumerable<string> emails)
        {
            return string.Join(", ", emails);
        }
    }
}

namespace Common.Helpers
{
    /// <summary>
    /// RSA with SHA-256 and PKCS#1 v1.5 padding; keys are PKCS#1 DER blobs.
    /// </summary>
    public class RsaSignatureManager
    {
        public byte[] GetSignature(byte[] data, byte[] privateKey)
        {
            using (var rsa = RSA.Create())
            {
                rsa.ImportRSAPrivateKey(privateKey, out _);
                return rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        public bool IsValid(byte[] data, byte[] signature, byte[] publicKey)
        {
            using (var rsa = RSA.Create())
            {
                rsa.ImportRSAPublicKey(publicKey, out _);
                return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }
    }
}
