/*
 * Listens for TCP connections on port 1702 on all interfaces and forwards everything received to
 * MessageHandler. Accept and receive both run as asynchronous callbacks that re-arm themselves.
 * New clients keep being accepted, and each connection keeps reading until it ends. Received bytes
 * are enqueued one by one under MessageHandler.MsgLock, the same lock its decoder thread takes.
 */
using System;
using System.Net.Sockets;
using System.Net;
using UnityEngine;

public class Server : MonoBehaviour {
    private int port = 1702;

    private TcpListener tcpListener;
    private TcpClient tcpClient;

    /// <summary>
    /// 1024 * 1024 * 50 = 52,428,800 bytes, also used as the socket's receive buffer size.
    /// </summary>
    private byte[] recvBuf = new byte[1024 * 1024 * 50];

    // Start is called before the first frame update
    void Start() {
        tcpListener = new TcpListener(IPAddress.Any, port);
        if (tcpListener != null) {
            tcpListener.Start();
            tcpListener.BeginAcceptTcpClient(AsyncAccept, null);
            Debug.Log("Elrilor Server Start...");
        } else {
            Debug.LogError("Elrilor Server Listen Error!");
        }
    }

    void OnDestroy() {
        if (tcpClient != null) {
            tcpClient.Close();
        }
        if (tcpListener != null) {
            tcpListener.Stop();
        }
    }

    void AsyncAccept(IAsyncResult ar) {
        tcpClient = tcpListener.EndAcceptTcpClient(ar);
        tcpClient.Client.ReceiveBufferSize = recvBuf.Length;
        tcpClient.Client.ReceiveTimeout = 1000;
        Debug.Log("client:" + tcpClient.Client.RemoteEndPoint.ToString());
        tcpClient.Client.BeginReceive(recvBuf, 0, recvBuf.Length, SocketFlags.None, AsyncReceive, tcpClient.Client);
        // Re-armed after each accept so later clients can still connect.
        tcpListener.BeginAcceptTcpClient(AsyncAccept, null);
    }

    void AsyncReceive(IAsyncResult ar) {
        Socket client = (Socket)ar.AsyncState;
        int bytesReceived;
        try {
            bytesReceived = client.EndReceive(ar);
        } catch (SocketException) {
            // 对方重置连接, 当作断开
            bytesReceived = 0;
        }

        // 停止标志收到后也会再收到一次长度为0的buffer
        if (bytesReceived > 0) {
            // The lock is held for the whole chunk so its bytes sit together in the queue. Receive
            // is re-armed only after queuing, so a connection's chunks enter in order.
            lock (MessageHandler.MsgLock) {
                for (int i = 0; i < bytesReceived; ++i) {
                    MessageHandler.MsgQueue.Enqueue(recvBuf[i]);
                }
            }

            // 开始一步接受循环，接受一次，再调用
            client.BeginReceive(recvBuf, 0, recvBuf.Length, SocketFlags.None, AsyncReceive, client);
        } else {
            // A zero-byte read, including one after a reset caught above, closes the socket and
            // ends that connection's loop.
            client.Close();
        }
    }
}
