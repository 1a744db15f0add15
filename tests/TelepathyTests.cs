/*
 * Checks a send pipe that copies each queued segment, packs all of them into one payload with a
 * 4-byte big-endian length before each, and puts the emptied buffers back in its pool. Also checks
 * the length writer, an exact-length read over a loopback TCP pair, and a client state's connected
 * flag. Pair opens a listener on a free port, connects, accepts, then stops the listener, so each
 * socket test gets one connected client and server.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Telepathy;
using Xunit;

public class TelepathyTests {
    [Fact]
    public void SendPipePacksQueuedMessagesBehindBigEndianLengthsAndReturnsBuffers() {
        var pipe = new MagnificentSendPipe(16);
        var first = new byte[] { 1, 2, 3 };
        pipe.Enqueue(new ArraySegment<byte>(first));
        first[0] = 9; // the pipe holds its own copy
        // Offset 1 and count 5 pick out 4..8, so the zeros on either side must not reach the
        // payload.
        pipe.Enqueue(new ArraySegment<byte>(new byte[] { 0, 4, 5, 6, 7, 8, 0 }, 1, 5));
        byte[] payload = null;

        Assert.True(pipe.DequeueAndSerializeAll(ref payload, out var size));
        // 16 = (4 + 3) + (4 + 5): one length prefix plus the bytes for each message.
        Assert.Equal(16, size);
        Assert.Equal(new byte[] { 0, 0, 0, 3, 1, 2, 3, 0, 0, 0, 5, 4, 5, 6, 7, 8 }, payload);
        Assert.Equal(0, pipe.Count);
        // Serializing returns both message buffers to the pool.
        Assert.Equal(2, pipe.PoolCount);
        // With nothing queued, the call reports false.
        Assert.False(pipe.DequeueAndSerializeAll(ref payload, out size));
    }

    [Fact]
    public void LengthsAreBigEndianAndClearReturnsPendingBuffers() {
        var bytes = new byte[6];
        // Offset 2 leaves the first two bytes alone and writes the high byte first.
        Utils.IntToBytesBigEndianNonAlloc(0x01020304, bytes, 2);
        Assert.Equal(new byte[] { 0, 0, 1, 2, 3, 4 }, bytes);

        var pipe = new MagnificentSendPipe(4);
        pipe.Enqueue(new ArraySegment<byte>(new byte[] { 1 }));
        pipe.Enqueue(new ArraySegment<byte>(new byte[] { 2 }));
        pipe.Clear();
        Assert.Equal(0, pipe.Count);
        // Clear hands the pending buffers back to the pool, as serializing does.
        Assert.Equal(2, pipe.PoolCount);
    }

    static (TcpClient client, TcpClient server) Pair() {
        // Port 0 lets the system choose a free port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new TcpClient();
        client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        var server = listener.AcceptTcpClient();
        listener.Stop();
        return (client, server);
    }

    [Fact]
    public void ReadExactlyJoinsPiecesAndFailsWhenThePeerClosesEarly() {
        var (client, server) = Pair();
        var writer = new Thread(() => {
            server.GetStream().Write(new byte[] { 1, 2, 3 });
            // The pauses split the data, so reading 6 bytes must join the 3 from the first write
            // with 3 from the second.
            Thread.Sleep(50);
            server.GetStream().Write(new byte[] { 4, 5, 6, 7 });
            Thread.Sleep(50);
            server.Close();
        });
        writer.Start();
        var buffer = new byte[10];
        Assert.True(client.GetStream().ReadExactly(buffer, 6));
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, buffer[..6]);
        // Only byte 7 is left before the peer closes, so 4 bytes can't be read and the call
        // returns false.
        Assert.False(client.GetStream().ReadExactly(buffer, 4));
        writer.Join();
        client.Close();
    }

    [Fact]
    public void ClientStateIsConnectedUntilDisposed() {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var state = new ClientConnectionState(16);
        Assert.False(state.Connected);
        state.client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        state.sendPipe.Enqueue(new ArraySegment<byte>(new byte[] { 1 }));
        Assert.True(state.Connected);

        // Dispose also empties the send pipe, as the next check shows.
        state.Dispose();
        Assert.False(state.Connected);
        Assert.Equal(0, state.sendPipe.Count);
        listener.Stop();
    }
}
