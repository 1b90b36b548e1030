// Stand-in for Unity's UNet (UnityEngine.Networking), written from the calls of the game's MyNetworkManager, working
// over loopback: a NetworkConnection is one end of a TCP connection between the two players' processes. It delivers each
// message it receives to the handler registered for its type, on the main thread, in the engine's frame loop.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    public class NetworkConnection : IDisposable
    {
        readonly Socket socket;
        readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        byte[] received = new byte[8192], outgoing = new byte[8192];
        int receivedCount, outgoingCount;
        internal bool closed;

        internal NetworkConnection(Socket socket)
        {
            this.socket = socket;
            socket.Blocking = false;
            socket.NoDelay = true;
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;

        // Both channels of the game (0 reliable, 1 unreliable) go over the one TCP stream, so every message arrives.
        public virtual bool SendWriter(NetworkWriter writer, int channelId)
        {
            if (closed) return false;
            var bytes = writer.ToArray();
            Reserve(ref outgoing, outgoingCount + bytes.Length);
            Buffer.BlockCopy(bytes, 0, outgoing, outgoingCount, bytes.Length);
            outgoingCount += bytes.Length;
            Flush();
            return !closed;
        }

        // Sends what is still queued, then closes the connection; the partner sees it end.
        public void Disconnect()
        {
            if (closed) return;
            try
            {
                socket.Blocking = true;
                socket.SendTimeout = 1000;
                if (outgoingCount > 0) socket.Send(outgoing, 0, outgoingCount, SocketFlags.None);
                outgoingCount = 0;
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException) { }
            Close();
        }

        public void Dispose() => Disconnect();

        internal void Close()
        {
            if (closed) return;
            closed = true;
            socket.Close();
        }

        void Flush()
        {
            while (outgoingCount > 0)
            {
                int sent = socket.Send(outgoing, 0, outgoingCount, SocketFlags.None, out SocketError error);
                if (error == SocketError.WouldBlock) return;
                if (error != SocketError.Success) { Lost(error.ToString()); return; }
                Buffer.BlockCopy(outgoing, sent, outgoing, 0, outgoingCount - sent);
                outgoingCount -= sent;
            }
        }

        // Called once a frame: sends what the socket could not take before, reads what arrived, runs the handlers.
        internal void Poll()
        {
            if (closed) return;
            Flush();
            string ended = null;
            while (!closed && ended == null)
            {
                Reserve(ref received, receivedCount + 4096);
                int count = socket.Receive(received, receivedCount, received.Length - receivedCount, SocketFlags.None, out SocketError error);
                if (error == SocketError.WouldBlock) break;
                if (error != SocketError.Success) ended = error.ToString();
                else if (count == 0) ended = "closed by the partner";
                else receivedCount += count;
            }
            Dispatch();
            if (ended != null) Lost(ended);
        }

        void Dispatch()
        {
            int offset = 0;
            while (!closed && receivedCount - offset >= 4)
            {
                int size = BinaryPrimitives.ReadUInt16LittleEndian(received.AsSpan(offset, 2));
                if (receivedCount - offset - 4 < size) break;
                short msgType = BinaryPrimitives.ReadInt16LittleEndian(received.AsSpan(offset + 2, 2));
                var payload = new byte[size];
                Buffer.BlockCopy(received, offset + 4, payload, 0, size);
                offset += 4 + size;
                if (!handlers.TryGetValue(msgType, out var handler))
                {
                    Debug.LogError($"NetworkConnection: no handler registered for message type {msgType}.");
                    continue;
                }
                try { handler(new NetworkMessage { msgType = msgType, conn = this, reader = new NetworkReader(payload, 0, size) }); }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (closed) return;
            Buffer.BlockCopy(received, offset, received, 0, receivedCount - offset);
            receivedCount -= offset;
        }

        void Lost(string reason)
        {
            if (closed) return;
            Debug.Log($"NetworkConnection: connection ended ({reason}).");
            Close();
        }

        static void Reserve(ref byte[] buffer, int size)
        {
            if (buffer.Length < size) Array.Resize(ref buffer, Math.Max(size, buffer.Length * 2));
        }
    }

    // Polls every socket of the stand-in once a frame, after the scripts' Update, so that connect callbacks and messages
    // reach the scripts on the main thread; Engine.Reset closes them all.
    static class NetworkLoop
    {
        static readonly List<NetworkManager> managers = new List<NetworkManager>();
        static readonly List<NetworkDiscovery> discoveries = new List<NetworkDiscovery>();

        static NetworkLoop()
        {
            Engine.AfterUpdate += Poll;
            Engine.ResetHooks += () =>
            {
                CloseAll();
                managers.Clear();
                NetworkManager.singleton = null;
            };
        }

        internal static void Add(NetworkManager manager) { if (!managers.Contains(manager)) managers.Add(manager); }
        internal static void Add(NetworkDiscovery discovery) { if (!discoveries.Contains(discovery)) discoveries.Add(discovery); }
        internal static void Remove(NetworkDiscovery discovery) => discoveries.Remove(discovery);

        internal static void CloseAll()
        {
            foreach (var m in managers.ToArray()) m.StopHost();
            foreach (var d in discoveries.ToArray()) d.Close();
        }

        static void Poll()
        {
            foreach (var m in managers.ToArray())
            {
                if (m.destroyed) { m.StopHost(); managers.Remove(m); }
                else m.Poll();
            }
            foreach (var d in discoveries.ToArray()) d.Poll();
        }
    }
}
