/*
 * Runs a blocking TCP server on the loopback address that serves one client at a time. It
 * publishes the client and its stream in static fields for other code to use. After a client
 * connects, it polls every millisecond until the client reports disconnected or _continue is
 * cleared. It then goes back to accepting.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;


namespace Logger
{
    public static class MyTcpListener
    {

        /// <summary>
        /// Both loops read this flag. Clearing it ends the polling loop, but a thread blocked in
        /// AcceptTcpClient waits there until a client arrives.
        /// </summary>
        public static bool _continue = true;
        public static NetworkStream stream = null;
        public static TcpClient client = null;

        public static void TcpServer(int port = 27015)
        {
            TcpListener server = null;
            try
            {
                // Set the TcpListener on the given port.
                Int32 port_ = port;
                IPAddress localAddr = IPAddress.Parse("127.0.0.1");

                server = new TcpListener(localAddr, port_);

                // Start listening for client requests.
                server.Start();

                // Enter the listening loop.
                while (_continue)
                {
                    Console.Write("Waiting for a connection... ");

                    // Perform a blocking call to accept requests.
                    client = server.AcceptTcpClient();
                    Console.WriteLine("Connected!");

                    // Each new connection replaces client and stream, so other code sees only the
                    // latest connection.
                    stream = client.GetStream();

                    while (_continue)
                    {
                        Thread.Sleep(1);

                        // Connected reflects the socket's state as of its last operation. A
                        // dropped client may show up here only after something has written to
                        // stream.
                        if (!client.Connected)
                        {
                            client.Close();
                            break;
                        }
                    }
                }

            }
            catch (SocketException e)
            {
                // A socket error, such as the port already being in use, is logged and ends the
                // server without being rethrown.
                Console.Out.WriteLine("SocketException: {0}", e);
            }
            finally
            {
                // Stop listening for new clients.
                server.Stop();
            }
        }

    }
}
