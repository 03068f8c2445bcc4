/*
 * Turns asynchronous Begin/End accept and receive into blocking calls. Each method starts the
 * operation and waits on a ManualResetEvent until the callback signals. It then returns the
 * callback's result, or rethrows its exception on the calling thread.
 */
using System;
using System.Net.Sockets;
using System.Threading;

public static class TcpExtensions
{
    public static Socket AcceptSocketAbortable(this TcpListener tcpListener)
    {
        Socket socket = null;
        // The callback can run on another thread, so its result or failure returns through these
        // captured locals.
        Exception exception = null;

        var clientConnected = new ManualResetEvent(false);

        tcpListener.BeginAcceptSocket(asyncResult =>
        {
            try
            {
                socket = tcpListener.EndAcceptSocket(asyncResult);
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            // Signalled after both paths, so the waiter is released even when EndAcceptSocket
            // throws.
            clientConnected.Set();
        }, null);

        clientConnected.WaitOne();

        if (exception != null) throw exception;

        return socket;
    }

    public static int ReceiveAbortable(this Socket s, byte[] buf, int size, SocketFlags socketFlags)
    {
        int ret = 0;
        Exception exception = null;

        var clientReceived = new ManualResetEvent(false);

        // Reads at most size bytes into buf, starting at offset 0.
        s.BeginReceive(buf, 0, size, socketFlags, asyncResult =>
        {
            try
            {
                // A zero count means the remote side closed the connection.
                ret = s.EndReceive(asyncResult);
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            clientReceived.Set();
        }, null);

        clientReceived.WaitOne();

        if (exception != null) throw exception;

        return ret;
    }
}
