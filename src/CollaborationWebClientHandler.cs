/*
 * Carries collaboration messages over plain HTTP instead of a socket: one long-lived GET response
 * streams incoming messages, and each outgoing batch is POSTed as a separate request. The
 * constructor starts receivingWork, which opens the GET and sets isReady, and sendingWork, which
 * waits for isReady before draining the inherited sendingQueue. Both directions use the same
 * framing: a two-byte start marker, a four-byte big-endian payload length, the payload from
 * Collaboration_MessageA.toBytes, then a two-byte end marker. Both threads stop by polling
 * isTerminated and report trouble through onDisconnected or onFailToSendMsg.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Threading;
using LitJson;

using Stream = System.IO.Stream;
using Debug = UnityEngine.Debug;
using Unity.IO.Compression;

public class CollaborationWebClientHandler : CollaborationClientHandler
{
    bool isReady;

    string resURI;
    string reqURI;

    /// <summary>
    /// Both markers must match what the peer writes; together with the length they add eight bytes
    /// to every message.
    /// </summary>
    byte[] startBytes = new byte[2] { 250, 175 };
    byte[] endBytes = new byte[2] { 175, 250 };
    /// <summary>
    /// Reused for each frame's length prefix in sendImmediate.
    /// </summary>
    byte[] payloadLength = new byte[4];

    HttpWebResponse httpWebResponse;

    public CollaborationWebClientHandler(string uri, string reqURI)
    {
        resURI = uri;
        this.reqURI = reqURI;

        receivingThread = new Thread(new ThreadStart(receivingWork));

        sendingThread = new Thread(new ThreadStart(sendingWork));

        receivingThread.Start();
        sendingThread.Start();
    }

    /// <summary>
    /// Builds one POST body holding every message in msgList, each one framed. It returns true only
    /// if both the upload and the response read succeed; failures are logged, not thrown. A message
    /// without an initiatorId gets CollaborationManager.current.myId before it is encoded.
    /// </summary>
    public override bool sendImmediate(List<Collaboration_MessageA> msgList)
    {
        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(reqURI);

        if (PriviNexManager.Instance.WebProxyInstance != null)
            webRequest.Proxy = PriviNexManager.Instance.WebProxyInstance;


        webRequest.ContentType = "multipart/form-data;";
        webRequest.Method = "POST";
        webRequest.KeepAlive = true;
        webRequest.Accept = "application/json, text/javascript, */*; q=0.01";
        webRequest.Headers.Add("Origin", "http://alpha.collab.example");
        webRequest.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/49.0.2623.112 Safari/537.36";
        webRequest.Referer = "http://alpha.collab.example/v2/test/studio.page";
        webRequest.Headers.Add("Accept-Encoding", "gzip, deflate");
        webRequest.Headers.Add("Accept-Language", "en-US,en;q=0.8,ko;q=0.6");

        MemoryStream stream = new MemoryStream();

        foreach (Collaboration_MessageA msg in msgList)
        {
            if (msg.initiatorId == null)
                msg.initiatorId = CollaborationManager.current.myId;

            int len;
            byte[] data = Collaboration_MessageA.toBytes(msg);
            len = data.Length;

            // Big-endian length: for a 300-byte payload the four bytes are 0, 0, 1, 44, since 300
            // = 1 × 256 + 44.
            payloadLength[0] = (byte)((len >> 24) & 0xff);
            payloadLength[1] = (byte)((len >> 16) & 0xff);
            payloadLength[2] = (byte)((len >> 8) & 0xff);
            payloadLength[3] = (byte)(len & (0xff));

            stream.Write(startBytes, 0, 2);
            stream.Write(payloadLength, 0, 4);
            stream.Write(data, 0, data.Length);
            stream.Write(endBytes, 0, 2);
        }

        byte[] byteArray = stream.ToArray();

        stream.Close();

        webRequest.ContentLength = byteArray.Length;
        // A base of 30 seconds plus one millisecond per 100 body bytes; for example, a
        // 500,000-byte body gets 30000 + 5000 = 35000 ms.
        webRequest.Timeout = 30000 + (int)(webRequest.ContentLength / 100);

        try
        {
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);

            dataStream.Flush();
            dataStream.Close();
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            return false;
        }

        try
        {
            Stream retStream = webRequest.GetResponse().GetResponseStream();
            retStream.ReadTimeout = int.MaxValue;

            // Reading one byte waits until the server has begun its answer, and only then is the
            // stream closed.
            int tmp = retStream.ReadByte();
            retStream.Close();
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            return false;
        }

        return true;
    }

    int m_sendFailCount = 0;

    /// <summary>
    /// msgList survives failed attempts, so a failed batch is resent together with anything queued
    /// since. Only the dequeue itself is inside lock(this). m_sendFailCount is reset after a
    /// success; once it passes 10, onFailToSendMsg fires on every further failed try, and each try
    /// is followed by a 100 ms pause.
    /// </summary>
    void sendingWork()
    {
        Debug.Log("sendingWork:Starts");

        List<Collaboration_MessageA> msgList = new List<Collaboration_MessageA>();

        while (isTerminated == false)
        {
            if (msgList.Count == 0)
            {
                // With nothing pending, the thread idles in 50 ms steps until messages are queued
                // and the GET connection has made isReady true.
                if (sendingQueue.Count == 0 || isReady == false)
                {
                    Thread.Sleep(50);
                    continue;
                }
            }

            while (sendingQueue.Count > 0)
            {
                lock (this)
                {
                    msgList.Add(sendingQueue.Dequeue());
                }
            }

            if (sendImmediate(msgList) == false)
            {
                m_sendFailCount++;
                if (m_sendFailCount > 10)
                {
                    if (onFailToSendMsg != null)
                        onFailToSendMsg(this);
                }
                Thread.Sleep(100);
                continue;
            }

            msgList.Clear();

            m_sendFailCount = 0;
        }

        Debug.Log("Sendwork:Finished");
    }

    void receivingWork()
    {
        // Tries the long-lived GET up to three times, with 100 ms between attempts. isReady is set
        // only once a response arrives, and that is what lets sendingWork begin.
        for (int i = 0; i < 3; i++)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(resURI);
                webRequest.Timeout = int.MaxValue;
                Debug.Log(resURI);

                webRequest.Method = "GET";
                httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                isReady = true;
                break;
            }
            catch
            {
                Thread.Sleep(100);
            }
        }

        if (httpWebResponse != null)
        {
            Debug.Log("IsReady!!");
            Stream responseStream = null;

            // A gzip-encoded response is unwrapped so the frame parser always sees the raw frames.
            if (httpWebResponse.ContentEncoding.Equals("gzip"))
                responseStream = new GZipStream(httpWebResponse.GetResponseStream(), CompressionMode.Decompress);
            else
                responseStream = httpWebResponse.GetResponseStream();


            responseStream.ReadTimeout = int.MaxValue;

            byte[] readBuffer = new byte[81920000];
            // bufferSize counts the valid bytes at the start of readBuffer; offset is where the
            // parser is currently looking for a start marker.
            int bufferSize = 0;
            int nextMsgSize = -1;
            int offset = 0;
            int readBytes = 0;

            while (isTerminated == false)
            {
                Thread.Sleep(10);

                try
                {
                    // Appends after the bytes already held, so a frame split across reads is
                    // completed by later reads.
                    readBytes = responseStream.Read(readBuffer, bufferSize, readBuffer.Length - bufferSize);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    if (isTerminated == false)
                    {
                        // Raises onDisconnected only when terminate hasn't already set
                        // isTerminated.
                        isTerminated = true;

                        if (onDisconnected != null)
                            onDisconnected(this);
                    }
                    break;
                }

                if (readBytes > 0)
                {
                    bufferSize += readBytes;
                }
                else
                {
                    // A zero-byte read means the server closed the stream; frames already buffered
                    // are still parsed below before the loop ends.
                    isTerminated = true;

                    if (onDisconnected != null)
                        onDisconnected(this);
                }

                // Eight bytes is the smallest complete frame: an empty payload plus both markers
                // and the length.
                while (bufferSize >= offset + 8)
                {

                    if (readBuffer[offset] == startBytes[0] && readBuffer[offset + 1] == startBytes[1])
                    {
                        nextMsgSize = 0;
                        nextMsgSize |= (readBuffer[offset + 2] << 24);
                        nextMsgSize |= (readBuffer[offset + 3] << 16);
                        nextMsgSize |= (readBuffer[offset + 4] << 8);
                        nextMsgSize |= (readBuffer[offset + 5]);

                        // Example: a 10-byte payload at offset 0 needs 18 buffered bytes, and its
                        // end marker must sit at indexes 16 and 17.
                        if (bufferSize >= nextMsgSize + 8 + offset)
                        {
                            if (readBuffer[nextMsgSize + 6 + offset] == endBytes[0] && readBuffer[nextMsgSize + 7 + offset] == endBytes[1])
                            {
                                byte[] partBytes = new byte[nextMsgSize];
                                System.Array.Copy(readBuffer, 6 + offset, partBytes, 0, nextMsgSize);
                                partBytesToMessage(partBytes);

                                // Drops the frame and any skipped bytes before it, then moves the
                                // rest to the start of the buffer so offset can return to 0.
                                bufferSize -= (nextMsgSize + 8 + offset);

                                if (bufferSize > 0)
                                {
                                    partBytes = new byte[bufferSize];
                                    System.Array.Copy(readBuffer, nextMsgSize + 8 + offset, partBytes, 0, bufferSize);
                                    System.Array.Copy(partBytes, 0, readBuffer, 0, bufferSize);
                                }

                                nextMsgSize = -1;
                                offset = 0;
                            }
                            else
                            {
                                // A wrong end marker means this start marker can't be trusted, so
                                // the parser steps past it and scans for the next one. If none is
                                // found, offset stops at the last byte, the loop condition fails,
                                // and parsing waits for more data.
                                Debug.Log("!!!!! some packets are lost!!: " + nextMsgSize + ", Offset: " + offset);
                                offset += 1;
                                for (; offset < bufferSize - 1; offset++)
                                {
                                    if (readBuffer[offset] == startBytes[0] && readBuffer[offset + 1] == startBytes[1])
                                        break;
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        // No start marker at offset, so bytes are skipped until one turns up;
                        // skipped bytes are only discarded when the next frame is consumed.
                        Debug.Log("!!!!! some packets are lost2!!: " + nextMsgSize + ", Offset: " + offset);
                        for (; offset < bufferSize - 1; offset++)
                        {
                            if (readBuffer[offset] == startBytes[0] && readBuffer[offset + 1] == startBytes[1])
                                break;
                        }
                    }
                }
            }
        }
        else
        {
            if (onDisconnected != null)
                onDisconnected(this);

            return;
        }

        Debug.Log("Terminated receivingWork");
    }

    /// <summary>
    /// Decodes one payload and passes it on, wrapped with this handler as its source, on the
    /// receiving thread.
    /// </summary>
    void partBytesToMessage(byte[] readBuffer)
    {
        Collaboration_MessageA msg = Collaboration_MessageA.toMessage(readBuffer);

        if (onReceiveMsg != null)
        {
            onReceiveMsg(new Collaboration_MessageW(this, msg));
        }
    }

    public override void terminate()
    {
        Debug.Log("Terminate WebClientHandler");
        // The flag stops both loops at their next check; closing the response also ends the
        // streamed GET.
        isTerminated = true;

        if (httpWebResponse != null)
            httpWebResponse.Close();

    }

}
