/*
 * Turns the raw bytes queued by the TCP server into method calls on the ElrilorPlayer object. A
 * background thread takes bytes from MsgQueue under MsgLock and feeds them one by one to a framing
 * state machine. Each finished frame is decoded as UTF-8 JSON text and queued under jsonLock.
 * Update, on Unity's main thread, takes at most one JSON string per frame, deserializes it and
 * calls the named method through SendMessage.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class MessageHandler : MonoBehaviour {
    private static MessageHandler instance;
    public static MessageHandler Instance {
        get {
            return instance;
        }
    }


    private static object msgLock = new object();
    public static object MsgLock {
        get {
            return msgLock;
        }
    }

    private static Queue<byte> msgQueue = new Queue<byte>();
    public static Queue<byte> MsgQueue {
        get {
            return msgQueue;
        }
    }

    private static bool msgStart = false;
    private static int msgLen;

    private static ParseState state = ParseState.IDLE;
    private static int pos = 0;
    private byte[] len = new byte[4];
    private byte[] payload;

    private static Queue<string> jsonQueue = new Queue<string>();
    private static object jsonLock = new object();
    /// <summary>
    /// volatile so the decoder thread sees OnDestroy clearing it and leaves its loop.
    /// </summary>
    private volatile bool decoding = true;

    void Awake() {
        instance = this;
    }

    void Start() {
        new Thread(MessageDecodeThread).Start();
    }

    void OnDestroy() {
        decoding = false;
    }

    void Update() {
        if (jsonQueue.Count > 0) {
            lock (jsonLock) {
                string jsonString = jsonQueue.Dequeue();

                try {
                    PyFunc pyFunc = Newtonsoft.Json.JsonConvert.DeserializeObject<PyFunc>(jsonString);

                    Debug.Log("Dequeue:" + jsonString.Length);
                    // The object is found by name for every message; SendMessage calls the method
                    // named func on its components, passing param.
                    GameObject.Find("ElrilorPlayer").SendMessage(pyFunc.func, pyFunc.param);
                } catch (System.Exception ex) {
                    Debug.LogException(ex);
                }
            }
        }
    }

    void MessageDecodeThread() {
        Debug.Log("Message begin decode");

        while (decoding) {
            if (msgQueue.Count > 0) {
                lock (msgLock) {
                    string json = MessageParse(msgQueue.Dequeue());

                    if (json != null) {
                        lock (jsonLock) {
                            jsonQueue.Enqueue(json);
                        }
                    }
                }
            } else {
                // Sleeping 1 ms when no bytes are waiting keeps the loop from spinning a core.
                Thread.Sleep(1);
            }
        }
    }
    /// <summary>
    /// A frame is a 0xFE start byte, then a 4-byte length in the machine's byte order, then that
    /// many payload bytes; bytes before a start byte are skipped. On little-endian hardware, FE 02
    /// 00 00 00 7B 7D returns "{}" on the last byte, and every earlier byte returns null.
    /// </summary>
    string MessageParse(byte b) {
        switch (state) {
            case ParseState.IDLE:
                if (b == 0xFE) {
                    state = ParseState.GOT_STA;
                    pos = 0;
                }

                break;
            case ParseState.GOT_STA:
                Debug.Log(state);
                len[pos++] = b;
                if (pos == len.Length) {
                    state = ParseState.GOT_LEN;
                    pos = 0;
                    msgLen = System.BitConverter.ToInt32(len, 0);
                    payload = new byte[msgLen];
                    Debug.Log("msgLen" + msgLen);
                }

                break;
            case ParseState.GOT_LEN:
                // 接受数据
                payload[pos++] = b;

                // 满足payload个字节后，结束
                if (pos == msgLen) {
                    state = ParseState.IDLE;
                    //解析JSON数据
                    return System.Text.Encoding.UTF8.GetString(payload);
                }

                break;
        }
        return null;
    }
}
