using UnityEngine;
using UnityEngine.Networking;

public class MyBroadCast : NetworkDiscovery
{
	//Host: open the server, then announce it
	public void Host() {
		Initialize();
		NetworkManager.singleton.StartServer();
		StartAsServer();
	}

	//Client: listen for a host's announcement
	public void Client() {
		Initialize();
		StartAsClient();
	}

	//Cancel hosting or searching
	public void Stop() {
		if (running) {
			StopBroadcast();
		}
		NetworkManager.singleton.StopHost();
	}

	//Found a host: stop listening and connect to it
	public override void OnReceivedBroadcast(string fromAddress, string data) {
		StopBroadcast();

		NetworkManager.singleton.networkAddress = fromAddress;
		NetworkManager.singleton.StartClient();
	}
}
