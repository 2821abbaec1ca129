using System;
using System.IO.Pipes;
using System.IO;
using System.Security.AccessControl;
using System.Threading;


namespace Logger
{
    public static class MyPipeHandler
    {
        public static bool _continue = true;

        public static NamedPipeServerStream serverStream = null;

        public static void NamedPipe()
        {
            try
            {
                // Security to allow other apps to connect to the pipe /////////////////////////
                var pipeSecurity = new PipeSecurity();
                // Grants read and write to the local Users group so apps running under ordinary
                // accounts can open the pipe.
                var pipeAccessRule = new PipeAccessRule("Users", PipeAccessRights.ReadWrite, AccessControlType.Allow);

                // Add the access rule to the security settings 
                pipeSecurity.AddAccessRule(pipeAccessRule);

                // Now set the security and other settings 
                serverStream = NamedPipeServerStreamAcl.Create("SolnotoEvKitUnity", PipeDirection.Out, 1, PipeTransmissionMode.Message, PipeOptions.None, 0, 1024, pipeSecurity);
                //////////////////////////////////////////////////////////////////////////////////

                // wait for a connection
                while (_continue)
                {
                    Console.Write("Waiting for a connection... ");

                    try
                    {
                        // Blocks until a client connects, so clearing _continue has no effect
                        // while waiting here.
                        serverStream.WaitForConnection();
                    }
                    catch (System.IO.IOException e)
                    {
                        // Somehow the app was not shut down and the user is trying to restart the app without resetting the usb.
                        if (serverStream.IsConnected)
                            serverStream.Disconnect();
                        continue;
                    }

                    Console.WriteLine("Connected!");

                    while (_continue)
                    {
                        Thread.Sleep(1);

                        if (!serverStream.IsConnected)
                        {
                            // Disconnect is required before the same server stream can accept
                            // another client.
                            serverStream.Disconnect();
                            break;
                        }
                    }

                }

            }
            catch (IOException e)
            {
                Console.Out.WriteLine("IOException: {0}", e);
            }
            finally
            {
                if (serverStream != null)
                {
                    if (serverStream.IsConnected)
                        serverStream.Disconnect();
                    serverStream.Close();
                }
            }

            return;
        }

    }
}
