/*
 * Enumerates a text file's lines from last to first by reading fixed-size byte blocks backward
 * from the end of one open stream. Each block is decoded and scanned from its last character, and
 * characters are collected in reverse until a newline ends the line. UTF-8 characters split across
 * a block boundary are carried over to the preceding block. Dispose closes the stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ValtaTo.Utilities
{
    public class ReverseLineReader : IDisposable, IEnumerable<string>
    {
        private readonly FileStream _fileStream;
        private readonly int _bufferSize;
        private readonly Encoding _encoding;

        public ReverseLineReader(string filePath, int bufferSize = 8192, Encoding encoding = null)
        {
            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            _fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _bufferSize = bufferSize;
            _encoding = encoding ?? Encoding.UTF8;
        }

        public IEnumerator<string> GetEnumerator()
        {
            byte[] buffer = new byte[_bufferSize];
            List<char> lineBuilder = new List<char>();
            // The length is taken when enumeration starts, so bytes appended later are not read.
            long position = _fileStream.Length;
            List<byte> leftoverBytes = new List<byte>();

            while (position > 0)
            {
                // With a 20000-byte file and an 8192-byte buffer, blocks are read at offsets 11808
                // and 3616, then 3616 bytes at offset 0.
                int bytesToRead = (int)Math.Min(_bufferSize, position);
                position -= bytesToRead;
                _fileStream.Seek(position, SeekOrigin.Begin);
                int actualBytesRead = _fileStream.Read(buffer, 0, bytesToRead);

                byte[] combinedBuffer;
                if (leftoverBytes.Count > 0)
                {
                    combinedBuffer = new byte[actualBytesRead + leftoverBytes.Count];
                    Array.Copy(buffer, 0, combinedBuffer, 0, actualBytesRead);
                    // The carried bytes began the block read just before, so they belong at the
                    // end of this earlier block.
                    leftoverBytes.CopyTo(combinedBuffer, actualBytesRead);
                    leftoverBytes.Clear();
                }
                else
                {
                    combinedBuffer = new byte[actualBytesRead];
                    Array.Copy(buffer, 0, combinedBuffer, 0, actualBytesRead);
                }

                int validStart = 0;
                // For UTF-8, trim leading continuation bytes (10xxxxxx) so they aren't passed in the chunk
                // and instead are saved for the next chunk.
                if (position > 0 && _encoding is UTF8Encoding)
                {
                    // A byte such as 0xA9 gives 0xA9 & 0xC0 = 0x80, so it is skipped and kept
                    // until its lead byte arrives in the earlier block.
                    while (validStart < combinedBuffer.Length && (combinedBuffer[validStart] & 0xC0) == 0x80)
                    {
                        validStart++;
                    }
                    if (validStart > 0)
                    {
                        for (int i = 0; i < validStart; i++)
                        {
                            leftoverBytes.Add(combinedBuffer[i]);
                        }
                    }
                }

                string chunk = _encoding.GetString(combinedBuffer, validStart, combinedBuffer.Length - validStart);

                // The first element of lineBuilder is the line's last character, because
                // characters are added in reverse.
                for (int i = chunk.Length - 1; i >= 0; i--)
                {
                    char c = chunk[i];

                    if (c == '\n')
                    {
                        // End of a line, yield the line
                        if (lineBuilder.Count > 0)
                        {
                            // Remove preceding CR if CRLF line ending
                            if (lineBuilder[0] == '\r') lineBuilder.RemoveAt(0);

                            lineBuilder.Reverse();
                            yield return new string(lineBuilder.ToArray());
                            lineBuilder.Clear();
                        }
                    }
                    else if (c != '\r' || lineBuilder.Count > 0)
                        lineBuilder.Add(c); // Build the line in reverse order
                }
            }

            // This is the file's first line, which has no newline before it.
            if (lineBuilder.Count > 0)
            {
                lineBuilder.Reverse();
                yield return new string(lineBuilder.ToArray()); // Yield last line
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() => _fileStream?.Dispose();
    }
}
