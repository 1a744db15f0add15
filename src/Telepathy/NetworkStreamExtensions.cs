using System;
using System.IO;
using System.Net.Sockets;

namespace Telepathy
{
    public static class NetworkStreamExtensions
    {
        // read with checks and exceptions handled
        // -> ReadSafely reads the max number of bytes possible
        //    if it returns '0' then this means the connection was closed
        public static int ReadSafely(this NetworkStream stream, byte[] buffer, int offset, int size)
        {
            // Errors from a broken or disposed connection come back as 0, the same as an orderly
            // close, so callers test one value.
            try
            {
                return stream.Read(buffer, offset, size);
            }
            catch (IOException)
            {
                return 0;
            }
            catch (ObjectDisposedException)
            {
                return 0;
            }
        }

        // read exactly 'amount' of bytes from the stream
        public static bool ReadExactly(this NetworkStream stream, byte[] buffer, int amount)
        {
            // keep reading NO LONGER THAN size
            // for example, we won't read the next message's bytes too
            // -> NetworkStream.Read reads as much as's available, up to n bytes
            // -> see also: https://msdn.microsoft.com/en-us/library/system.net.sockets.networkstream.read.aspx
            // => so we have to read in a loop
            int bytesRead = 0;
            while (bytesRead < amount)
            {
                int remaining = amount - bytesRead;
                // Offset is bytesRead, so each read appends after the last one. buffer must hold
                // at least amount bytes.
                int next = stream.ReadSafely(buffer, bytesRead, remaining);
                if (next > 0)
                {
                    bytesRead += next;
                }
                else
                {
                    // A zero read means the peer closed or failed. The bytes already in buffer are
                    // then incomplete.
                    return false;
                }
            }

            return true;
        }
    }
}
