// Stand-in for the ELP packet link library, which cannot be had: a TCP server that accepts
// clients on its port and sends bytes to every client still connected.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ELP
{
    public class TCPServer
    {
        private TcpListener listener;
        private List<Socket> clients = new List<Socket>();

        public TCPServer(UInt16 port)
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            Thread accepter = new Thread(AcceptClients);
            accepter.IsBackground = true;
            accepter.Start();
        }

        private void AcceptClients()
        {
            while (true)
            {
                Socket client = listener.AcceptSocket();
                lock (clients)
                    clients.Add(client);
            }
        }

        internal void Send(byte[] bytes)
        {
            lock (clients)
            {
                foreach (Socket client in clients.ToArray())
                {
                    try
                    {
                        client.Send(bytes);
                    }
                    catch (SocketException)
                    {
                        // the client has left
                        clients.Remove(client);
                        client.Close();
                    }
                }
            }
        }
    }
}
