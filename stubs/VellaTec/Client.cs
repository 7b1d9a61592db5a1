// Stand-in for the maker's licence client (not to be had): a TCP client to the licence server on this machine,
// at VELLATEC_HOST (default 127.0.0.1) and VELLATEC_PORT (default 1703).
using System;
using System.Net.Sockets;

namespace VellaTec
{
    public static class Client
    {
        public static Socket mySocket;

        public static void Send(byte[] data)
        {
            if (mySocket == null || !mySocket.Connected)
            {
                mySocket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    mySocket.Connect(Environment.GetEnvironmentVariable("VELLATEC_HOST") ?? "127.0.0.1",
                        int.Parse(Environment.GetEnvironmentVariable("VELLATEC_PORT") ?? "1703"));
                }
                catch
                {
                    mySocket.Dispose();
                    mySocket = null;
                    throw;
                }
            }
            mySocket.Send(data);
        }

        // Reads the answer; a connection the server closed is dropped so the next Send opens a new one.
        public static int Read(byte[] buffer, int offset, int count)
        {
            int n = mySocket.Receive(buffer, offset, count, SocketFlags.None);
            if (n == 0)
            {
                mySocket.Dispose();
                mySocket = null;
            }
            return n;
        }
    }
}
