/*
 * Runs the static TCP server on a background thread and checks three things: bytes written to its
 * shared stream reach a local client, clearing _continue ends the server, and a taken port ends it
 * without an exception.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Logger;
using Xunit;

namespace EvKit.Tests
{
    public class MyTcpListenerTests
    {
        private static int FreePort()
        {
            // Binding port 0 lets the system choose a free port, which is released again for the
            // server.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void PacketsWrittenToTheStreamReachTheLocalClient()
        {
            int port = FreePort();
            MyTcpListener._continue = true;
            var server = new Thread(() => MyTcpListener.TcpServer(port)) { IsBackground = true };
            server.Start();
            TcpClient client = null;
            // Connecting is retried for up to 5 s, until the server thread is listening.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                try { client = new TcpClient("127.0.0.1", port); return true; }
                catch (SocketException) { return false; }
            }, 5000));
            using (client)
            {
                // Waits until the server has set stream for the accepted client before writing to
                // it.
                Assert.True(SpinWait.SpinUntil(() => MyTcpListener.stream != null, 5000));
                MyTcpListener.stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                var received = new byte[3];
                client.GetStream().ReadExactly(received);
                Assert.Equal(new byte[] { 1, 2, 3 }, received);
                MyTcpListener._continue = false;
                Assert.True(server.Join(5000));
            }
        }

        [Fact]
        public void TakenPortEndsTheListenerWithoutThrowing()
        {
            var holder = new TcpListener(IPAddress.Loopback, 0);
            holder.Start();
            try
            {
                var server = new Thread(() => MyTcpListener.TcpServer(((IPEndPoint)holder.LocalEndpoint).Port)) { IsBackground = true };
                server.Start();
                // An exception escaping the thread would end the test process, so returning within
                // 5 s shows that TcpServer handled the bind failure.
                Assert.True(server.Join(5000));
            }
            finally { holder.Stop(); }
        }
    }
}
