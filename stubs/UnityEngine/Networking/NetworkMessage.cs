// Stand-in for Unity's UNet (UnityEngine.Networking), written from the calls of the game's MyNetworkManager, working
// over loopback: a received message as a handler gets it.
namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
    }
}
