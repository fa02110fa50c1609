/*
 * Defines the serializable message exchanged in a collaboration session and the client that opens
 * a session and relays messages. Collaboration_MessageA is turned into bytes and back with
 * BinaryFormatter. connectTo builds a CollaborationClientHandler, either over a TCP socket or as a
 * web handler, and wires the handler's receive, disconnect and send-failure callbacks to this
 * client's own delegates. sendToServer queues a message for the handler's sending thread, while
 * sendToServerImmediate writes on the caller's thread. Received messages arrive wrapped in
 * Collaboration_MessageW on the handler's receiving thread, and sends are ignored until connectTo
 * has created a handler.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Threading;

using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

/// <summary>
/// CollabMessage between client and server
/// </summary>
[Serializable]
public class Collaboration_MessageA
{
    public CollaborationMsgT msgType;
    public string initiatorId; //Sender Id
    public int state; //Server state update (ClientManager)
    
    //sequence number for the message. For some messages we need to check,
    //whether how many messages from client or server is knocked off.
    public int msgUID = -1;
    
    public Collaboration_MessageA()
    {
    }

    //Static binary methods(Data --> Binary)
     public static byte[] toBytes(Collaboration_MessageA msg)
	 {
         // Serializes the whole object graph. The bytes become the payload that the handler frames
         // and sends.
         BinaryFormatter bf = new BinaryFormatter();
         MemoryStream mem = new MemoryStream();
         bf.Serialize(mem, msg);
         byte[] buf =  mem.ToArray();
         return buf;
     }
     public static Collaboration_MessageA toMessage(byte[] bytes)
    {
         BinaryFormatter bf = new BinaryFormatter();
         // The binder set here is consulted to resolve each type name read from the stream.
         bf.Binder = new Collaboration_ModelDataBinder();
         MemoryStream mem = new MemoryStream(bytes);
         // 'as' yields null when the stream holds a different type, while a malformed stream
         // throws.
         Collaboration_MessageA mb = bf.Deserialize(mem) as Collaboration_MessageA;
         return mb;
    }
}

/// <summary>
/// Message Wrapper class for sending msg to main thread
/// </summary>
public class Collaboration_MessageW
{
    /// <summary>
    /// The handler that received the message, so a listener can tell connections apart.
    /// </summary>
    public CollaborationClientHandler handler;
    public Collaboration_MessageA messageA;

    public Collaboration_MessageW(CollaborationClientHandler handler, Collaboration_MessageA messageA)
    {
        this.handler = handler;
        this.messageA = messageA;
    }
}

/// <summary>
/// Establish a connection with the server and wait for sending/receiving streams.
/// </summary>
public class CollaborationClient
{
    /// <summary>
    /// unity does not allow to destroy game objects from other threads. So, deleate functions have call backs
    /// so that game objects call back the despective function to finish the actions.
    /// </summary>
    public delegate void CollaborationMessageDelegate(Collaboration_MessageW msg);
    public CollaborationMessageDelegate onReceiveMsg;

    public delegate void CollaborationClientHandlerDelegate(CollaborationClientHandler handler);
    public CollaborationClientHandlerDelegate onConnected;
    public CollaborationClientHandlerDelegate onDisconnected;

    CollaborationClientHandler clientHandler;
    TcpClient socket;

    public CollaborationClient()
    {
    }

    public void connectTo(string ipAddr, int port)
    {
        socket = new TcpClient();

        IAsyncResult result = socket.BeginConnect(ipAddr, port, null, null);
        WaitHandle connectionChecker = result.AsyncWaitHandle;
        try
        {
            // Waits up to five seconds for the connection. On timeout the socket is closed and a
            // TimeoutException reaches the caller, after the finally block has closed the wait
            // handle.
            if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5), false))
            {
                //server not found
                socket.Close();
                throw new TimeoutException();
            }
            // The handler starts its receive and send threads in its constructor, so the callbacks
            // are assigned right after; its receive thread waits for onReceiveMsg before reading.
            clientHandler = new CollaborationClientHandler(socket);
            clientHandler.onReceiveMsg = new CollaborationClientHandler.CollaborationMessageDelegate(OnReceivedMsg);
            clientHandler.onDisconnected = delegate (CollaborationClientHandler userId) {
                if (onDisconnected != null)
                {
                    onDisconnected(clientHandler);
                }
            };

            // A run of failed sends first stops the handler, which ends both of its loops, and
            // then reports a disconnect to the owner.
            clientHandler.onFailToSendMsg = delegate (CollaborationClientHandler userId) {
                clientHandler.terminate();
                if (onDisconnected != null)
                {
                    onDisconnected(clientHandler);
                }
            };
        }
        finally
        {
            connectionChecker.Close();
        }
    }

    public void connectTo(string hostname, string pwd)
    {
        // The password is escaped for the query string; hostname and user id are inserted as
        // given. The join address is used for sending and the client address for receiving.
        string sendURI = string.Format("http://{0}:{1}/join?hostname={2}&pwd={3}&clientname={4}", CollaborationManager.GameServerIP, CollaborationManager.GameServerPort,
            hostname, Uri.EscapeDataString(pwd), PriviNexManager.Instance.UserId);

        string receiveURI = string.Format("http://{0}:{1}/client?hostname={2}&clientname={3}", CollaborationManager.GameServerIP, CollaborationManager.GameServerPort,
            hostname, PriviNexManager.Instance.UserId);

        // The web handler is given both addresses, and its callbacks are wired the same way as in
        // the TCP path.
        clientHandler = new CollaborationWebClientHandler(sendURI, receiveURI);
        clientHandler.onReceiveMsg = new CollaborationClientHandler.CollaborationMessageDelegate(OnReceivedMsg);
        clientHandler.onDisconnected = delegate (CollaborationClientHandler userId) {
            if (onDisconnected != null)
            {
                onDisconnected(clientHandler);
            }
        };

        clientHandler.onFailToSendMsg = delegate (CollaborationClientHandler userId) {
            clientHandler.terminate();
            if (onDisconnected != null)
            {
                onDisconnected(clientHandler);
            }
        };
    }

    public void sendToServer(Collaboration_MessageA msg)
    {
        if (clientHandler != null)
        {
            clientHandler.send(msg);
        }
    }

    /// <summary>
    /// Sends one message synchronously on the calling thread, bypassing the queue. Any exception is
    /// swallowed and the result is ignored, so a failure passes silently.
    /// </summary>
    public void sendToServerImmediate(Collaboration_MessageA msg)
    {
        List<Collaboration_MessageA> messages = new List<Collaboration_MessageA>();
        messages.Add(msg);

        if (clientHandler != null)
        {
            try
            {
                clientHandler.sendImmediate(messages);
            }
            catch (System.Exception)
            {
            }
        }
    }

    /// <summary>
    /// Runs on the handler's receiving thread; subscribers must move any main-thread work there
    /// themselves.
    /// </summary>
    void OnReceivedMsg(Collaboration_MessageW msg)
    {
        if (onReceiveMsg!=null)
        {
            onReceiveMsg(msg);
        }
    }

    /// <summary>
    /// Does nothing before connectTo. Otherwise it stops the handler's loops and closes its socket.
    /// </summary>
    public void terminate()
    {
        if (clientHandler != null)
        {
            clientHandler.terminate();
        }
    }
}
