/*
 * Hosts a TCP collaboration session and links it to a game server over HTTP. A background accept
 * thread wraps each incoming TcpClient in a client handler, adds it to a shared set, and routes
 * its messages and disconnects to the public callbacks. setUpServer also registers the host with
 * the game server, builds a web handler for it, and starts a thread that pings the server every 30
 * seconds. Broadcasts go to every handler in the set under a lock. terminate sets the shared flag
 * that ends both loops, then shuts down the clients, the listener and the game server handler.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using System.IO;

using I = System.IO;

public class CollaborationServer
{
    public delegate void ClientHandlerDelegate(CollaborationClientHandler handler);
    public delegate void CollaborationMessageDelegate(Collaboration_MessageW msg);
    public delegate void IntDelegate(int connectionId);

    public CollaborationMessageDelegate onReceiveMsg;

    public ClientHandlerDelegate onConnected;
    public ClientHandlerDelegate onDisconnected;

    TcpListener serverSocket;

    Thread acceptThread;
    Thread pingThread;

    HashSet<CollaborationClientHandler> clientHandlerSet = new HashSet<CollaborationClientHandler>();

    CollaborationClientHandler handlerForGameServer;
    /// <summary>
    /// Stays false until the game server handler delivers its first message, so broadcasts are held
    /// back from the game server until then.
    /// </summary>
    bool isNeedToSendtoGameServer;

    bool isTerminated;
    int mPort;

    public CollaborationServer()
    {
    }

    /// <summary>
    /// The listener and accept thread start before the HTTP setup, so clients can still connect if
    /// building the URLs or handler throws. In that case handlerForGameServer stays null and no
    /// ping thread runs. A null pwd is sent as an empty value; any other value is URI-escaped.
    /// </summary>
    public void setUpServer(int port, string pwd = "")
    {
        serverSocket = new TcpListener(IPAddress.Any, port);

        acceptThread = new Thread(new ThreadStart(workForListen));
        acceptThread.Start();

        try
        {
            string url = string.Format("http://{0}:{1}/register?hostname={2}&pwd={3}&ip={4}&port={5}",
                CollaborationManager.GameServerIP, CollaborationManager.GameServerPort, PriviNexManager.Instance.UserId,
                pwd == null ? "" : System.Uri.EscapeDataString(pwd),
                CollaborationManager.current.getExternalIPAddress(), port);
            string reqQueryUrl = string.Format("http://{0}:{1}/host?hostname={2}", CollaborationManager.GameServerIP, CollaborationManager.GameServerPort,
                PriviNexManager.Instance.UserId);
            handlerForGameServer = new CollaborationWebClientHandler(url, reqQueryUrl);
            handlerForGameServer.onReceiveMsg = OnReceivedMsgFromGameServer;
            handlerForGameServer.onDisconnected = OnDisconnected;

            isNeedToSendtoGameServer = false;

            pingThread = new Thread(new ThreadStart(workForPing));
            pingThread.Start();
        }
        catch (System.Exception e)
        {
            handlerForGameServer = null;
            Debug.LogException(e);
        }
    }

    public void sendToAll(Collaboration_MessageA msg)
    {
        // The lock keeps the accept thread from adding a handler while the set is being
        // enumerated.
        lock (clientHandlerSet)
        {
            foreach (CollaborationClientHandler client in clientHandlerSet)
            {
                client.send(msg);
            }
        }

        if (handlerForGameServer != null && isNeedToSendtoGameServer)
            handlerForGameServer.send(msg);

    }

    /// <summary>
    /// The message is wrapped in a one-item list for sendImmediate. Each client's exception is
    /// swallowed, so one failing client does not stop delivery to the rest.
    /// </summary>
    public void sendToAllImmediate(Collaboration_MessageA msg)
    {
        List<Collaboration_MessageA> msgList = new List<Collaboration_MessageA>();
        msgList.Add(msg);

        lock (clientHandlerSet)
        {
            foreach (CollaborationClientHandler client in clientHandlerSet)
            {
                try
                {
                    client.sendImmediate(msgList);
                }
                catch
                {

                }
            }
        }

        try
        {
            if (handlerForGameServer != null && isNeedToSendtoGameServer)
                handlerForGameServer.sendImmediate(msgList);
        }
        catch
        {

        }

    }

    /// <summary>
    /// Sends directly without taking the lock, so the handler need not be in the set.
    /// </summary>
    public void sendToClient(CollaborationClientHandler handler, Collaboration_MessageA msg)
    {

        handler.send(msg);
    }



    private void OnReceivedMsgFromGameServer(Collaboration_MessageW msg)
    {
        // The flag only moves from false to true and is never reset here.
        if (isNeedToSendtoGameServer == false)
            isNeedToSendtoGameServer = true;

        if (onReceiveMsg != null)
            onReceiveMsg(msg);
    }



    void OnReceivedMsg(Collaboration_MessageW msg)
    {
        if (onReceiveMsg != null)
            onReceiveMsg(msg);
    }

    void workForListen()
    {
        serverSocket.Start();

        while (isTerminated == false)
        {
            // Polling Pending every 100 ms, rather than blocking in AcceptTcpClient, lets the loop
            // notice isTerminated between checks.
            if (serverSocket.Pending() == false)
            {
                Thread.Sleep(100);
                continue;
            }

            TcpClient clientSocket = serverSocket.AcceptTcpClient();

            CollaborationClientHandler handler = new CollaborationClientHandler(clientSocket);
            handler.onReceiveMsg = OnReceivedMsg;
            handler.onDisconnected = OnDisconnected;

            lock (clientHandlerSet)
                clientHandlerSet.Add(handler);

            // onConnected runs on the accept thread, after the handler is already in the set.
            if (onConnected != null)
            {
                onConnected(handler);
            }
        }
    }

    void workForPing()
    {
        string pingQueryUrl = string.Format("http://{0}:{1}/ping?hostname={2}", CollaborationManager.GameServerIP, CollaborationManager.GameServerPort,
                PriviNexManager.Instance.UserId);

        while (isTerminated == false)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(pingQueryUrl);
                webRequest.Method = "GET";
                // Only the request matters, so the response is closed at once. A failure is logged
                // and the loop carries on.
                webRequest.GetResponse().Close();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            // The loop sleeps 30000 ms, so after terminate the ping thread may take up to 30
            // seconds to exit.
            Thread.Sleep(30000);
        }

    }


    void OnDisconnected(CollaborationClientHandler handler)
    {
        // The game server handler is excluded from termination here. Either way, the
        // onDisconnected callback still runs.
        if (handler != handlerForGameServer)
        {
            handler.terminate();
        }

        if (onDisconnected != null)
        {
            onDisconnected(handler);
        }
    }

    /// <summary>
    /// Needs setUpServer to have run first, because serverSocket and acceptThread are used without
    /// null checks. The flag is set first so both loops stop. Clients are terminated before the
    /// listener stops, and the set is cleared last.
    /// </summary>
    public void terminate()
    {
        isTerminated = true;

        lock (clientHandlerSet)
        {
            foreach (CollaborationClientHandler client in clientHandlerSet)
            {
                client.terminate();
            }
        }

        serverSocket.Stop();
        acceptThread.Abort();

        if (handlerForGameServer != null)
        {
            handlerForGameServer.terminate();
        }

        lock (clientHandlerSet)
            clientHandlerSet.Clear();
    }

}
