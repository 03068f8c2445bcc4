/*
 * Runs each blocking accept or receive on its own thread through Run, which can end the wait with
 * a callback and returns either the result or the thrown exception.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

public class TcpExtensionsTests
{
    [Fact]
    public void AcceptAndReceiveReturnWhatArrivesAndThrowWhenEnded()
    {
        // Port 0 makes the system pick a free port, which LocalEndpoint then reports.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using var client = new TcpClient();
        client.Connect((IPEndPoint)listener.LocalEndpoint);
        Func<object> accept = () => listener.AcceptSocketAbortable();
        var socket = (Socket)Run(accept);
        client.Client.Send(new byte[] { 1, 2, 3 });
        var buf = new byte[3];
        Func<object> receive = () => socket.ReceiveAbortable(buf, 2, SocketFlags.None);
        // With a 2-byte limit, the three sent bytes arrive as 2 then 1, so buf ends as {3, 2, 0}.
        Assert.Equal(2, Run(receive));
        Assert.Equal(1, Run(receive));
        Assert.Equal(new byte[] { 3, 2, 0 }, buf);
        Assert.IsAssignableFrom<Exception>(Run(receive, _ => socket.Close()));
        Assert.IsType<ThreadInterruptedException>(Run(accept, thread => thread.Interrupt()));
        Assert.IsAssignableFrom<Exception>(Run(accept, _ => listener.Stop()));
    }

    static object Run(Func<object> wait, Action<Thread> end = null)
    {
        object result = null;
        Exception error = null;
        var thread = new Thread(() => error = Record.Exception(() => result = wait()));
        thread.Start();
        Thread.Sleep(200);
        end?.Invoke(thread);
        // Fails the test instead of hanging if the wait never ends.
        Assert.True(thread.Join(5000));
        return error ?? result;
    }
}
