using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// WebSocket connection to the game server. Received messages wait in receiveQueue until
/// ServerCommunication.Update reads them on the main thread.
/// </summary>
public class WsClient
{
    public ConcurrentQueue<string> receiveQueue = new ConcurrentQueue<string>();

    private string url;
    private ClientWebSocket socket = new ClientWebSocket();
    private CancellationTokenSource cancellation = new CancellationTokenSource();
    private Task receiveTask;
    // the socket allows one send at a time, so each send waits for the one before it
    private Task lastSend = Task.CompletedTask;
    private readonly object sendLock = new object();
    // set once Disconnect starts, after which failed sends and receives are expected
    private volatile bool disconnecting;

    public WsClient(string url)
    {
        this.url = url;
    }

    /// <summary>
    /// Never throws: a failed connection is logged and leaves the state Closed.
    /// </summary>
    public async Task Connect()
    {
        try
        {
            await socket.ConnectAsync(new Uri(url), cancellation.Token).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Debug.LogError("Could not connect to " + url + ": " + e.Message);
            // moves a socket that never started connecting (no URL) to Closed as well
            socket.Abort();
            return;
        }
        receiveTask = Task.Run(ReceiveLoop);
    }

    public void Send(string message)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(message);
        Enqueue(() => socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, cancellation.Token));
    }

    /// <summary>
    /// Sends the close after any pending sends and waits up to a second for each step, then stops
    /// the receive loop.
    /// </summary>
    public void Disconnect()
    {
        disconnecting = true;
        try
        {
            if (socket.State == WebSocketState.Open)
            {
                Enqueue(() => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None)).Wait(1000);
                // the loop ends when the server answers the close
                if (receiveTask != null)
                {
                    receiveTask.Wait(1000);
                }
            }
        }
        catch (Exception)
        {
        }
        cancellation.Cancel();
    }

    public WebSocketState GetConnectionState()
    {
        return socket.State;
    }

    public bool IsConnectionOpen()
    {
        return socket.State == WebSocketState.Open;
    }

    private Task Enqueue(Func<Task> send)
    {
        lock (sendLock)
        {
            lastSend = RunAfter(lastSend, send);
            return lastSend;
        }
    }

    private async Task RunAfter(Task previous, Func<Task> send)
    {
        // previous never fails: every send catches its own errors
        await previous.ConfigureAwait(false);
        try
        {
            await send().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            if (!disconnecting)
            {
                Debug.LogError("WebSocket send failed: " + e.Message);
            }
        }
    }

    private async Task ReceiveLoop()
    {
        byte[] buffer = new byte[8192];
        MemoryStream message = new MemoryStream();
        try
        {
            // after our own close the loop keeps reading until the server's answer to it
            while (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseSent)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancellation.Token).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    // answers a close the server started; after our own close the state is
                    // already Closed here
                    if (socket.State == WebSocketState.CloseReceived)
                    {
                        await Enqueue(() => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None)).ConfigureAwait(false);
                    }
                    break;
                }
                // a message may come in several frames; it is queued once its last frame arrives
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    receiveQueue.Enqueue(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                    message.SetLength(0);
                }
            }
        }
        catch (Exception e)
        {
            if (!disconnecting)
            {
                Debug.LogError("WebSocket receive failed: " + e.Message);
            }
        }
    }
}
