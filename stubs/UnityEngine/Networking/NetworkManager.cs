// Stand-in for Unity's UNet (UnityEngine.Networking), written from the calls of the game's MyNetworkManager, working
// over loopback: NetworkManager runs the server (a TCP listener) or the client (a TCP connection to the server) and
// tells its subclass of each new connection; NetworkTransport is the transport layer it runs on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        // The server listens on this address and port, and the client connects to them: this machine by default.
        public string networkAddress = "127.0.0.1";
        public int networkPort = 7777;

        [NonSerialized] Socket listener, connecting;
        [NonSerialized] Task connectTask;
        [NonSerialized] NetworkConnection clientConnection;
        [NonSerialized] readonly List<NetworkConnection> serverConnections = new List<NetworkConnection>();

        void Awake()
        {
            singleton = this;
            NetworkLoop.Add(this);
        }

        public bool StartServer()
        {
            StopServer();
            Socket socket = null;
            try
            {
                var address = Resolve(networkAddress);
                socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                socket.Bind(new IPEndPoint(address, networkPort));
                socket.Listen(4);
                socket.Blocking = false;
            }
            catch (SocketException e)
            {
                socket?.Close();
                Debug.LogError($"NetworkManager: cannot listen on {networkAddress}:{networkPort} ({e.Message}).");
                return false;
            }
            listener = socket;
            NetworkLoop.Add(this);
            return true;
        }

        public void StartClient()
        {
            StopClient();
            var address = Resolve(networkAddress);
            connecting = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            connectTask = connecting.ConnectAsync(new IPEndPoint(address, networkPort));
            NetworkLoop.Add(this);
        }

        public void StopServer()
        {
            listener?.Close();
            listener = null;
            foreach (var c in serverConnections) c.Close();
            serverConnections.Clear();
        }

        public void StopClient()
        {
            connecting?.Close();
            connecting = null;
            connectTask = null;
            clientConnection?.Close();
            clientConnection = null;
        }

        public void StopHost()
        {
            StopServer();
            StopClient();
        }

        // Stops the server and the client of the current manager, which stops being the singleton.
        public static void Shutdown()
        {
            if (ReferenceEquals(singleton, null)) return;
            singleton.StopHost();
            singleton = null;
        }

        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnClientConnect(NetworkConnection conn) { }

        static IPAddress Resolve(string address) =>
            IPAddress.TryParse(address, out var ip) ? ip : Dns.GetHostAddresses(address).First(a => a.AddressFamily == AddressFamily.InterNetwork);

        // Once a frame: a finished connect attempt, new connections to the server, then what each connection received.
        internal void Poll()
        {
            if (connectTask != null && connectTask.IsCompleted)
            {
                var (task, socket) = (connectTask, connecting);
                connectTask = null;
                connecting = null;
                if (task.Status != TaskStatus.RanToCompletion)
                {
                    socket.Close();
                    Debug.LogError($"NetworkManager: cannot connect to {networkAddress}:{networkPort} ({task.Exception?.InnerException?.Message}).");
                }
                else
                {
                    clientConnection = new NetworkConnection(socket);
                    Callback(() => OnClientConnect(clientConnection));
                }
            }
            while (listener != null && listener.Poll(0, SelectMode.SelectRead))
            {
                Socket socket;
                try { socket = listener.Accept(); }
                catch (SocketException) { break; }
                var conn = new NetworkConnection(socket);
                serverConnections.Add(conn);
                Callback(() => OnServerConnect(conn));
            }
            clientConnection?.Poll();
            foreach (var c in serverConnections.ToArray()) c.Poll();
            serverConnections.RemoveAll(c => c.closed);
        }

        static void Callback(Action call)
        {
            try { call(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public sealed class NetworkTransport
    {
        NetworkTransport() { }

        // The stand-in's sockets need no set-up.
        public static void Init() { }

        // Closes every socket of the stand-in: servers, connections and discovery.
        public static void Shutdown() => NetworkLoop.CloseAll();
    }
}
