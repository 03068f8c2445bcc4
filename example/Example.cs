/*
 * Copies bytes from one accepted loopback connection, on the port given in args[0], to standard
 * output.
 */
#:project ../src
using System.Net;
using System.Net.Sockets;

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
var socket = listener.AcceptSocketAbortable();
var stdout = Console.OpenStandardOutput();
var buf = new byte[1024];
int count;
while ((count = socket.ReceiveAbortable(buf, buf.Length, SocketFlags.None)) > 0)
{
    stdout.Write(buf, 0, count);
}
