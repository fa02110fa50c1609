/*
 * Sends and receives collaboration messages over one TCP connection using two background threads
 * started by the connecting constructors. send only queues; the sending thread drains the queue
 * into a batch and writes each message as a frame of start marker, big-endian length, payload and
 * end marker. The receiving thread collects bytes in one large buffer, finds frames by their
 * markers and length, decodes them and raises onReceiveMsg on that thread. After more than ten
 * failed batches in a row it raises onFailToSendMsg, and when the stream closes or fails it raises
 * onDisconnected. terminate stops both loops and closes the socket.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using System.Xml.Serialization;

using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// This class only carries out the sending and receiving of messages
///	Packet structure is
///		Start Bytes(2bytes: 250/175)	:	msg length(4bytes)	: msg data	: End Bytes(2bytes: 175/250)
/// </summary>
public class CollaborationClientHandler
{
    public delegate void CollaborationMessageDelegate(Collaboration_MessageW msg);
    /// <summary>
    /// Raised on the receiving thread for each decoded message, wrapped together with this handler.
    /// </summary>
    public CollaborationMessageDelegate onReceiveMsg;

    public delegate void CollaborationClientHandlerDelegate(CollaborationClientHandler clientHandler);
    /// <summary>
    /// Raised from the receiving thread when the peer closes the stream or reading throws.
    /// </summary>
    public CollaborationClientHandlerDelegate onDisconnected;
    /// <summary>
    /// Raised from the sending thread on each failed batch once more than ten have failed in a row.
    /// </summary>
    public CollaborationClientHandlerDelegate onFailToSendMsg;

    TcpClient mSocket;
    NetworkStream stream;

    // Client Received Thread
    protected System.Threading.Thread receivingThread;
    // Client Sending Thread
    protected System.Threading.Thread sendingThread;

    /// <summary>
    /// Loop condition of both worker threads; set by terminate or when the peer closes.
    /// </summary>
    protected bool isTerminated = false;
    protected int successCnt;
    //messages to send.. for main thread.
    protected Queue<Collaboration_MessageA> sendingQueue = new Queue<Collaboration_MessageA>();
    /// <summary>
    /// Counts calls to send.
    /// </summary>
    protected int msgCnt;

    /// <summary>
    /// Consecutive failed batches; reset to zero after a successful one.
    /// </summary>
    private int m_sendFailCount = 0;

    public CollaborationClientHandler()
    {
    }

    /// <summary>
    /// Wraps an already connected TcpClient and starts both threads at once, before any callback
    /// can be assigned.
    /// </summary>
    public CollaborationClientHandler(TcpClient socket)
    {
        mSocket = socket;
        // 8192 matches the chunk size receivingWork asks for per Read.
        mSocket.SendBufferSize = 8192;
        mSocket.ReceiveBufferSize = 8192;
        stream = mSocket.GetStream();

        receivingThread = new System.Threading.Thread(receivingWork);
        sendingThread = new System.Threading.Thread(sendingWork);

        receivingThread.Start();
        sendingThread.Start();
    }

    /// <summary>
    /// Connects to the host and port of the URI, ignoring scheme and path; the TcpClient
    /// constructor throws if the connection fails.
    /// </summary>
    public CollaborationClientHandler(string uri)
    {
        System.Uri address = new System.Uri(uri);
        mSocket = new TcpClient(address.Host, address.Port);
        mSocket.SendBufferSize = 8192;
        mSocket.ReceiveBufferSize = 8192;
        stream = mSocket.GetStream();
        
        receivingThread = new System.Threading.Thread(receivingWork);
        sendingThread = new System.Threading.Thread(sendingWork);
        
        receivingThread.Start();
        sendingThread.Start();
    }

    /// <summary>
    /// Only queues the message; the sending thread picks it up within about 50 ms, locking on this
    /// handler like sendingWork does.
    /// </summary>
    public void send(Collaboration_MessageA msg)
    {
        lock (this)
        {
            sendingQueue.Enqueue(msg);
        }
        msgCnt++;
    }
    /// <summary>
    /// Writes each message as a frame straight onto the stream; a stream exception propagates to
    /// the caller, otherwise the result is true.
    /// </summary>
    public virtual bool sendImmediate(List<Collaboration_MessageA> msgList)
    {
        foreach (Collaboration_MessageA msg in msgList)
        {
            // Messages without an initiator get the local collaboration id before serialising.
            if (msg.initiatorId == null)
            {
                msg.initiatorId = CollaborationManager.current.myId;
            }

            int length;
            byte[] buffer = Collaboration_MessageA.toBytes(msg);
            length = buffer.Length;

            // The length is big-endian: e.g. a 300-byte payload (0x12C) gives 0, 0, 1, 44.
            payloadLength[0] = (byte)((length >> 24) & 0xFF);
            payloadLength[1] = (byte)((length >> 16) & 0xFF);
            payloadLength[2] = (byte)((length >> 8) & 0xFF);
            payloadLength[3] = (byte)(length & 0xFF);

            stream.Write(startBytes, 0, 2);
            stream.Write(payloadLength, 0, 4);
            stream.Write(buffer, 0, buffer.Length);
            stream.Write(endBytes, 0, 2);
            stream.Flush();
        }
        return true;
    }

    /// <summary>
    /// Frame markers, compared byte for byte by receivingWork.
    /// </summary>
    private byte[] startBytes = { 250, 175 };
    private byte[] endBytes = { 175, 250 };
    private byte[] payloadLength = new byte[4];

    /// <summary>
    /// Sleeps 50 ms while there is nothing to send, so queued messages wait at most about that
    /// long.
    /// </summary>
    void sendingWork()
    {
        List<Collaboration_MessageA> messages = new List<Collaboration_MessageA>();

        while (!isTerminated)
        {
            if (messages.Count == 0 && sendingQueue.Count == 0)
            {
                Thread.Sleep(50);
                continue;
            }
            // All queued messages are moved into one batch that goes out in a single sendImmediate
            // call.
            while (sendingQueue.Count > 0)
            {
                lock (this)
                {
                    messages.Add(sendingQueue.Dequeue());
                }
            }

            // A write on a closed connection throws; it counts as a failed send, as the web
            // handler's sendImmediate reports one.
            bool isSent;
            try
            {
                isSent = sendImmediate(messages);
            }
            catch (System.Exception)
            {
                isSent = false;
            }

            // A failed batch is kept and resent whole after 100 ms, so messages written before the
            // failure go out again.
            if (!isSent)
            {
                m_sendFailCount++;
                if (m_sendFailCount > 10 && onFailToSendMsg != null)
                {
                    onFailToSendMsg(this);
                }

                Thread.Sleep(100);
                continue;
            }
            messages.Clear();
            m_sendFailCount = 0;
        }
    }

    void receivingWork()
    {
        // Received bytes start at offset 0; a frame plus the 8192-byte read room after it must fit
        // in 8,192,000 bytes, otherwise Read throws and the handler reports a disconnect.
        byte[] buf = new byte[8192000];
        int receiveOffset = 0;
        // -1 means no header has been decoded; headerOffset is where the current frame candidate
        // starts.
        int receivedMsgSize = -1;
        int headerOffset = 0;

        int size = 0;

        // The owner sets onReceiveMsg after the constructor started this thread; a message that
        // is already waiting (a builder's hello) must not be read before.
        while (onReceiveMsg == null && !isTerminated)
            Thread.Sleep(10);

        try
        {
            while (!isTerminated)
            {
                // Read blocks until data arrives; zero means the peer closed the connection.
                size = stream.Read(buf, receiveOffset, 8192);
                if (size > 0)
                {
                    receiveOffset += size;
                }
                else
                {
                    // After a close the parse loop still runs once over the bytes already
                    // buffered, then the outer loop ends.
                    isTerminated = true;
                    if (onDisconnected != null)
                    {
                        onDisconnected(this);
                    }
                }

                // Parsing needs at least the 8 framing bytes past headerOffset.
                while (receiveOffset >= headerOffset + 8 && (receivedMsgSize == -1 || receivedMsgSize <= receiveOffset + headerOffset))
                {
                    if (buf[headerOffset] == 250 && buf[headerOffset + 1] == 175)
                    {
                        receivedMsgSize = 0;
                        receivedMsgSize |= buf[headerOffset + 2] << 24;
                        receivedMsgSize |= buf[headerOffset + 3] << 16;
                        receivedMsgSize |= buf[headerOffset + 4] << 8;
                        receivedMsgSize |= buf[headerOffset + 5];

                        // A frame with payload length n spans n + 8 bytes: start marker at 0 and
                        // 1, length at 2 to 5, payload at 6 to n + 5, end marker at n + 6 and n +
                        // 7, e.g. 308 bytes for n = 300.
                        if (receiveOffset >= receivedMsgSize + 8 + headerOffset)
                        {

                            if (buf[receivedMsgSize + 6 + headerOffset] == 175 && buf[receivedMsgSize + 7 + headerOffset] == 250)
                            {
                                byte[] buffer = new byte[receivedMsgSize];
                                System.Array.Copy(buf, 6 + headerOffset, buffer, 0, receivedMsgSize);

                                partBytesToMessage(buffer);

                                // Everything up to the frame's end, including bytes skipped before
                                // its header, is dropped and the rest is moved to the front
                                // through a temporary copy.
                                receiveOffset -= receivedMsgSize + 8 + headerOffset;
                                if (receiveOffset > 0)
                                {
                                    buffer = new byte[receiveOffset];
                                    System.Array.Copy(buf, receivedMsgSize + 8 + headerOffset, buffer, 0, receiveOffset);
                                    System.Array.Copy(buffer, 0, buf, 0, receiveOffset);
                                }

                                receivedMsgSize = -1;
                                headerOffset = 0;
                            }
                            else
                            {
                                // A missing end marker means the start pair was not a real header,
                                // so scanning resumes one byte further.
                                headerOffset++;
                                receivedMsgSize = -1;
                            }
                        }
                        else
                        {
                            // The frame is incomplete; more bytes must be read before parsing
                            // again.
                            break;
                        }

                    }
                    else
                    {
                        // Scans for the next 250, 175 pair, stopping at the last buffered byte if
                        // none is found.
                        for (; headerOffset < (receiveOffset - 1); headerOffset++)
                        {
                            if (buf[headerOffset] == 250 && buf[headerOffset + 1] == 175)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        catch(System.Exception)
        {
            // Any exception, including a failed decode or one thrown by an onReceiveMsg handler,
            // ends the thread and is reported as a disconnect; closing the socket in terminate can
            // also end a blocked Read here.
            if (onDisconnected != null)
            {
                onDisconnected(this);
            }
        }
    }

    /// <summary>
    /// Decodes a payload and hands it, together with this connection, to the receive callback on
    /// the receiving thread.
    /// </summary>
    void partBytesToMessage(byte[] readBuffer)
    {
        Collaboration_MessageA msg = Collaboration_MessageA.toMessage(readBuffer);

        if (onReceiveMsg != null)
        {
            onReceiveMsg(new Collaboration_MessageW(this, msg));
        }
    }

    /// <summary>
    /// Both threads check isTerminated; closing the socket also ends a Read that is waiting for
    /// data.
    /// </summary>
    public virtual void terminate()
    {
        isTerminated = true;

        if (mSocket != null)
        {
            mSocket.Close();
        }
    }
}
