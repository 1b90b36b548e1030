// Stand-in for Unity's UNet (UnityEngine.Networking), written from the calls of the game's MyNetworkManager, working
// over loopback: NetworkDiscovery lets a host announce itself over UDP and a client hear it. The announcement goes to
// broadcastAddress (this machine by default) at broadcastPort, where a listening client receives it.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkDiscovery : MonoBehaviour
    {
        public string broadcastAddress = "127.0.0.1";
        public int broadcastPort = 47777;
        public int broadcastInterval = 1000;
        public string broadcastData = "HELLO";

        static readonly byte[] header = Encoding.ASCII.GetBytes("UNDC");

        [NonSerialized] byte[] message;
        [NonSerialized] readonly byte[] buffer = new byte[2048];
        [NonSerialized] Socket socket;
        [NonSerialized] bool server, client;
        [NonSerialized] float nextSend;

        public bool running => server || client;
        public bool isServer => server;
        public bool isClient => client;

        // Makes the announcement from broadcastData.
        public bool Initialize()
        {
            var data = Encoding.UTF8.GetBytes(broadcastData ?? "");
            message = new byte[header.Length + data.Length];
            header.CopyTo(message, 0);
            data.CopyTo(message, header.Length);
            // Always true here, whatever the length of broadcastData; Unity's Initialize logs an
            // error and returns false when the data is over its maximum size.
            return true;
        }

        // Announces the host every broadcastInterval milliseconds (of the engine's unscaled time), from this frame on.
        public bool StartAsServer()
        {
            if (!CanStart("StartAsServer")) return false;
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { EnableBroadcast = true, Blocking = false };
            server = true;
            nextSend = Time.unscaledTime;
            NetworkLoop.Add(this);
            return true;
        }

        // Listens for announcements; the port may be shared, so that several listeners on one machine work.
        public bool StartAsClient()
        {
            if (!CanStart("StartAsClient")) return false;
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                s.Bind(new IPEndPoint(IPAddress.Any, broadcastPort));
                s.Blocking = false;
            }
            catch (SocketException e)
            {
                s.Close();
                Debug.LogError($"NetworkDiscovery StartAsClient: cannot listen on port {broadcastPort} ({e.Message}).");
                return false;
            }
            socket = s;
            client = true;
            NetworkLoop.Add(this);
            return true;
        }

        public void StopBroadcast()
        {
            if (!running)
            {
                Debug.LogError("NetworkDiscovery StopBroadcast: not running.");
                return;
            }
            Close();
        }

        public virtual void OnReceivedBroadcast(string fromAddress, string data) { }

        bool CanStart(string what)
        {
            if (message == null) { Debug.LogError($"NetworkDiscovery {what}: not initialized."); return false; }
            if (running) { Debug.LogError($"NetworkDiscovery {what}: already running."); return false; }
            return true;
        }

        internal void Close()
        {
            socket?.Close();
            socket = null;
            server = client = false;
            NetworkLoop.Remove(this);
        }

        // Once a frame: the host's announcement when it is due; on a client, each announcement heard.
        internal void Poll()
        {
            if (destroyed) { Close(); return; }
            if (server && Time.unscaledTime >= nextSend)
            {
                nextSend = Time.unscaledTime + broadcastInterval / 1000f;
                try { socket.SendTo(message, new IPEndPoint(IPAddress.Parse(broadcastAddress), broadcastPort)); }
                catch (SocketException) { }
            }
            while (client && isActiveAndEnabled && socket.Available > 0)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int count;
                try { count = socket.ReceiveFrom(buffer, ref from); }
                catch (SocketException) { break; }
                if (count < header.Length || !buffer.AsSpan(0, header.Length).SequenceEqual(header)) continue;
                string data = Encoding.UTF8.GetString(buffer, header.Length, count - header.Length);
                try { OnReceivedBroadcast(((IPEndPoint)from).Address.ToString(), data); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
