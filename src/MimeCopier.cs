/*
 * Copies a MIME message from one stream to another and replaces selected headers on the way.
 * Replacement headers are written first. Then come the original header lines, minus any whose name
 * matches a replacement (together with their folded continuation lines), then the blank separator
 * line, and then the body copied unchanged in blocks. Reading and writing both use code page 1252,
 * and both streams are left open and passed to SetStreamToProcessingSuitableState once copying is
 * done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.Emailing;
using Enterprise.Common;
using Enterprise.Common.Collections;

namespace BusinessRules.Scanning
{
    public sealed class MimeCopier:IMimeCopier
    {
        /// <summary>
        /// The same encoding is used for reader and writer, so body characters are written back as
        /// they were read.
        /// </summary>
        private static readonly Encoding ExtendedAscii = CodePagesEncodingProvider.Instance.GetEncoding(1252);
        /// <summary>
        /// Used as the reader and writer buffer size and as the body copy block size, in
        /// characters.
        /// </summary>
        private const int BufferSize = 1024;
        #region Public Methods

        public void CopyMimeWithHeadersProcessing(Stream sourceStream, Stream destinationStream,
            IList<MessageHeader> messageHeadersToUpdate)
        {
            // Runs first so that the writer is flushed and disposed before either stream is
            // repositioned.
            ProcessMime(sourceStream, destinationStream, messageHeadersToUpdate);
            sourceStream.SetStreamToProcessingSuitableState();
            destinationStream.SetStreamToProcessingSuitableState();
        }

        #endregion
        #region Private Methods

        private void ProcessMime(Stream sourceStream, Stream destinationStream, IList<MessageHeader> headersToUpdate)
        {
            // Both are opened with leaveOpen true, so disposing them flushes the writer but does
            // not close the caller's streams.
            using (var outputWriter = OpenMimeWriter(destinationStream))
            using (var textReader = OpenMimeReader(sourceStream))
            {
                // Written in list order, ahead of every original header.
                headersToUpdate.ForEach(headerToAdd => WriteHeader(outputWriter, headerToAdd.Name, headerToAdd.Value));
                // Original lines whose names equal a header being replaced are dropped,
                // together with their folded lines.
                CopyHeadersPart(headersToUpdate, textReader, outputWriter);
                CopyBodyPart(textReader, outputWriter);
            }
        }

        /// <summary>
        /// multilineMode is true after a header line whose name matches a replacement, and it makes
        /// the following continuation lines be skipped. Example: updating Subject with input
        /// "Subject: a", "\tb", "From: x", "", body gives the new Subject, then "From: x", "",
        /// body. A continuation line before any header is kept.
        /// </summary>
        private void CopyHeadersPart(IList<MessageHeader> headersToUpdate, StreamReader textReader, StreamWriter outputWriter)
        {
            var multilineMode = false;
            while (true)
            {
                var line = textReader.ReadLine();
                // Tested before the end check. An empty line never counts as a continuation, so it
                // still ends the headers.
                if (IsMultilineHeaderPart(line))
                {
                    if (multilineMode == false)
                    {
                        outputWriter.WriteLine(line);
                    }
                    continue;
                }

                if (IsEndOfHeadersReached(line))
                {
                    // A null line means the stream ended without a blank separator, so nothing is
                    // written and the body copy reads nothing.
                    if (line != null)
                    {
                        outputWriter.WriteLine(line);
                    }
                    break;
                }

                // The name before the colon must match whole, so updating "X-A" keeps an original
                // "X-AB" header.
                multilineMode = headersToUpdate.FirstOrDefault(headerToUpdate => line?.Split(':')[0].TrimEnd().Equals(headerToUpdate.Name, StringComparison.OrdinalIgnoreCase) ?? false) != null;
                if (multilineMode == false)
                {
                    outputWriter.WriteLine(line);
                }
            }
        }

        private static bool IsMultilineHeaderPart(string line)
        {
            // Only space and tab count as folding whitespace.
            return !string.IsNullOrEmpty(line) && IsWhiteSpace(line[0]);
        }

        private void WriteHeader(StreamWriter writer, string name, string value)
        {
            // Writes "Name: value" on one line unless the value needs folding. A null name or
            // value throws NullReferenceException.
            writer.WriteLine(name + ": " + SplitHeaderValueIfRequired(name.Length, value));
        }

        private string SplitHeaderValueIfRequired(int nameLength, string headerValue)
        {
            var splittedValue = headerValue;
            // Example: name "X-Id" (4) with a 300-character value gives 4+1+300=305, which is over
            // 255. The value is split into 127, 127 and 46 characters, joined by a newline and a
            // tab.
            if (nameLength + 1 + splittedValue.Length > 255)
            {
                var splitted = SplitByLength(splittedValue).ToArray();
                splittedValue = splitted.JoinToString(Environment.NewLine + "\t");
            }
            return splittedValue;
        }

        private static IEnumerable<string> SplitByLength(string value)
        {
            // Fixed 127-character pieces with a shorter last piece. An empty value yields no
            // pieces.
            for (var index = 0; index < value.Length; index += 127)
            {
                yield return value.Substring(index, Math.Min(127, value.Length - index));
            }
        }

        private static StreamReader OpenMimeReader(Stream sourceStream)
        {
            // Because byte-order-mark detection is on, a BOM at the start of the source overrides
            // code page 1252.
            return new StreamReader(sourceStream, ExtendedAscii, true, BufferSize, true);
        }

        private static bool IsEndOfHeadersReached(string headerLine)
        {
            // A blank line or the end of the stream ends the header section.
            return string.IsNullOrEmpty(headerLine);
        }

        private static StreamWriter OpenMimeWriter(Stream destinationStream)
        {
            return new StreamWriter(destinationStream, ExtendedAscii, BufferSize, true);
        }

        private static void CopyBodyPart(TextReader textReader, TextWriter outputWriter)
        {
            var buffer = new char[BufferSize];
            int readSymbols;
            // ReadBlock returns 0 only at the end of the stream, so every remaining character is
            // copied.
            while ((readSymbols = textReader.ReadBlock(buffer, 0, buffer.Length)) > 0)
            {
                outputWriter.Write(buffer, 0, readSymbols);
            }
        }

        private static bool IsWhiteSpace(char c)
        {
            // Characters such as '\r' or form feed are not treated as folding.
            return c == '\t' || c == ' ';
        }
        #endregion
    }
}
