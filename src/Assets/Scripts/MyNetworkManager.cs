/*
 * Runs a two-player VR match over Unity's low-level networking by subclassing NetworkManager and
 * exchanging hand-built messages keyed by the NetworkID enum. Lobby buttons start broadcast
 * discovery; the connect callbacks store the partner connection, register message handlers and
 * show the opponent's head and hand cubes. Spawned objects get a local integer ID on each peer,
 * and a SPAWN_ID reply links the two IDs so later transform, rigidbody, plasma and destroy
 * messages can name the receiver's copy. Ready, start, stop, pause and disconnect messages keep
 * both peers' lobby, countdown and pause state in step, mostly through DOTween callback chains.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using DG.Tweening;

public class MyNetworkManager : NetworkManager
{
	/// <summary>
	/// Message type codes are consecutive shorts from 444 (PLAYER_MOVEMENT) to 462 (DISCONNECT), so
	/// both peers must share the same member order. For each type, the reader must pull fields in
	/// exactly the order the matching writer wrote them.
	/// </summary>
	public enum NetworkID : short {
		PLAYER_MOVEMENT = 444,
		NETWORK_SPAWN,
		SPAWN_ID,
		RANDOM_SEED,
		TRANSFORM_UPDATE,
		CHILD_TRANSFORM_UPDATE,
		RIGIDBODY_UPDATE,
		DESTROY,
		TAKE_DAMAGE,
		SUPPORT_ORB,
		ICEWALL,
		PLASMA_RING,
		SANCTUARY,
		READY,
		START_GAME,
		STOP_GAME,
		PAUSE,
		UNPAUSE,
		DISCONNECT
	};

	static MyNetworkManager instance = null;
	public static MyNetworkManager GetInstance() {
		// Looks the component up on the NetworkManager singleton rather than using the static
		// field, and yields null when no singleton exists.
		return NetworkManager.singleton ? NetworkManager.singleton.GetComponent<MyNetworkManager>() : null;
	}

	public NetworkConnection GetPartner() {
		return partner;
	}

	public bool IsServer() {
		return isServer;
	}

	public GameObject ctrEye, leftHand, rightHand, ctrCube, leftCube, rightCube;
	public GameObject leftCanvas, rightCanvas, ctrCanvas, black_fade;
	public GameObject host, join, ready, mainmenu, disconnect, stop, hover;
	public GameObject blue_light1, blue_light2, pink_light1, pink_light2;
	public Transform monolith_blue, monolith_red;
	public GameObject pause_menu, end_menu;
	public TextMesh pause_text;
	public GameObject loading_circle;
	public TextMesh start_text;
	public SanctuaryEffect blue_heal, red_heal;
	public ArenaLogic playerHP;
	public SupportSpawner supportSpawner;
	public HealthDisplayV2 armHP;
	public LightShaftFaceObject[] blueLights, redLights;
	public GestureShield2 shieldGesture;

	/// <summary>
	/// The one connection to the other player, set in OnServerConnect or OnClientConnect. It is
	/// null until then, which is why NetworkSpawn, the update senders and Update check it before
	/// sending.
	/// </summary>
	NetworkConnection partner;
	
	//Non-player objects that can be spawned
	public List<GameObject> networkSpawnables;

	//Similar to an ID_REGISTRY where a key stores a gameObject
	Dictionary<int, GameObject> networkObjects;
	//Used to store the InstanceID of the GameObject pointing to its ID in networkObjects
	Dictionary<int, int> networkObjectIDs;

	//id_counter for networkObjects' keys
	int id_counter = 0;

	//Network Transform writes to id_counter (increment after write) and 
	//Reads keys the value stored at id_counter of NetworkSpawn object

	//ID MAP
	//key=ID on the sender's side
	//value=ID on the receiver's side
	Dictionary<int, int> networkIDRelation;

	/// <summary>
	/// icewall is the prefab picked out of networkSpawnables in Start; lc is the loading-circle
	/// copy shown while searching, destroyed when a partner appears or the search stops.
	/// </summary>
	GameObject icewall, lc;

	/// <summary>
	/// Which monolith is open; each is flipped on every ready toggle, so its value follows that
	/// side's ready state.
	/// </summary>
	bool blue_open, red_open;
	/// <summary>
	/// serverReady and clientReady are only toggled on the host, so only the host's Update can see
	/// both set and start the match. isIPaused marks the peer that asked for the pause, and
	/// isPausing blocks a second pause or unpause while a countdown runs.
	/// </summary>
	bool serverReady, clientReady, gameStarted, isIPaused, isPaused, isPausing;
	bool canUnpause;
	/// <summary>
	/// hostJoinPressed guards Host, Client, StopBroadcast and the exit methods so each action runs
	/// once per press.
	/// </summary>
	bool isServer = false, hostJoinPressed = false;
	
	
	Queue<GameObject> tempObjects;

	void Start() {
		instance = this;
		networkObjects = new Dictionary<int, GameObject>();
		networkObjectIDs = new Dictionary<int, int>();
		networkIDRelation = new Dictionary<int, int>();
		tempObjects = new Queue<GameObject>();

		// The ice wall prefab is found by exact name; if none matches, icewall stays null.
		foreach (GameObject go in networkSpawnables) {
			if (go.name == "IceWall") {
				icewall = go;
				break;
			}
		}

		// In-match HUD and the shield gesture stay hidden until StartGame turns them on, and the
		// opponent cubes until ShowOpponent.
		playerHP.BlueWallHealth.SetActive(false);
		playerHP.RedWallHealth.SetActive(false);
		armHP.gameObject.SetActive(false);
		rightHand.transform.Find("SupportDisplay").gameObject.SetActive(false);

		shieldGesture.GestureEnabled = false;

		ctrCube.SetActive(false);
		leftCube.SetActive(false);
		rightCube.SetActive(false);

		NetworkTransport.Init();
	}

	void OnDestroy() {
		// Shutting down both the manager and the transport when this object goes away lets a
		// reloaded scene call NetworkTransport.Init again in Start.
		NetworkManager.Shutdown();
		NetworkTransport.Shutdown();
	}

	IEnumerator LoadSceneCoroutine(string scene) {
		AsyncOperation op = SceneManager.LoadSceneAsync(scene);
		while (!op.isDone) {
			yield return null;
		}
	}

	public void MainMenu() {
		// The whole manager object is destroyed before the menu scene loads, once the screen has
		// faded to black.
		FadeIn(
			() => {
				Destroy(gameObject);
				SceneManager.LoadScene("MainMenu");
			}, 0.3f
		);
	}

	public void Ready() {
		// Only the host tracks its own ready flag; the client just flips its red monolith and lets
		// the READY message toggle clientReady on the host.
		if (isServer) {
			serverReady = !serverReady;
			MonolithTween(true, blue_open = !blue_open);
		} else {
			MonolithTween(false, red_open = !red_open);
		}

		NetworkWriter writer = new NetworkWriter();

		// READY carries no data; the receiver treats each one as a toggle in SyncReady, so both
		// sides stay in step only if no message is lost or duplicated.
		writer.StartMessage((short)NetworkID.READY);
		writer.FinishMessage();
		partner.SendWriter(writer, 0);
	}

	public void Host() {
		if (hostJoinPressed) return;

		hostJoinPressed = true;

		join.GetComponent<GameButtonUI>().FadeOut(1f);
		mainmenu.GetComponent<GameButtonUI>().FadeOut(1f);

		// A relative move by zero does nothing to the position and only serves as a 0.5 s timer;
		// the 2.5 s one below swaps the buttons for the stop button.
		transform.DOMove(Vector3.zero, 0.5f).SetRelative().OnComplete(() => {
			host.GetComponent<GameButtonUI>().FadeOut(1f);
		});

		transform.DOMove(Vector3.zero, 2.5f).SetRelative().OnComplete(() => {
			host.SetActive(false);
			join.SetActive(false);
			mainmenu.SetActive(false);

			stop.SetActive(true);
			// Advertising as host starts only after the stop button has faded in, so StopBroadcast
			// has a visible control.
			stop.GetComponent<GameButtonUI>().FadeIn(() => {
				start_text.gameObject.SetActive(true);
				start_text.text = "Waiting for player...";

				loading_circle.SetActive(true);
				lc = Instantiate(loading_circle);

				GetComponent<MyBroadCast>().Host();
			});
		});
	}

	public void Client() {
		if (hostJoinPressed) return;
		
		hostJoinPressed = true;
		
		host.GetComponent<GameButtonUI>().FadeOut(1f);
		mainmenu.GetComponent<GameButtonUI>().FadeOut(1f);

		// Same timed sequence as Host, but the join button fades last and MyBroadCast searches as
		// a client.
		transform.DOMove(Vector3.zero, 0.5f).SetRelative().OnComplete(() => {
			join.GetComponent<GameButtonUI>().FadeOut(1f);
		});

		transform.DOMove(Vector3.zero, 2.5f).SetRelative().OnComplete(() => {
			host.SetActive(false);
			join.SetActive(false);
			mainmenu.SetActive(false);

			stop.SetActive(true);
			stop.GetComponent<GameButtonUI>().FadeIn(() => {
				start_text.gameObject.SetActive(true);
				start_text.text = "Finding a host...";

				lc = Instantiate(loading_circle);

				GetComponent<MyBroadCast>().Client();
			});
		});
	}

	public void StopBroadcast() {
		// Ignored unless a host or join search is running.
		if (!hostJoinPressed) return;
		
		hostJoinPressed = false;

		GetComponent<MyBroadCast>().Stop();
		start_text.gameObject.SetActive(false);

		if (lc) Destroy(lc);

		stop.GetComponent<GameButtonUI>().FadeOut(1f);
		// After 2.5 s the lobby buttons come back and the stop button is hidden.
		transform.DOMove(Vector3.zero, 2.5f).SetRelative().OnComplete(() => {
			host.SetActive(true);
			join.SetActive(true);
			mainmenu.SetActive(true);
			stop.SetActive(false);

			host.GetComponent<GameButtonUI>().FadeIn(() => {}, 1f);
			join.GetComponent<GameButtonUI>().FadeIn(() => {}, 1f);
			mainmenu.GetComponent<GameButtonUI>().FadeIn(() => {}, 1f);
		});
	}

	void Pause() {
		// Both peers run this three-second countdown of one-second zero-move timers before the
		// pause menu actually pauses.
		pause_text.gameObject.SetActive(true);
		pause_text.text = "Pausing in 3...";

		transform.DOMove(Vector3.zero, 1f).SetRelative().OnComplete(() => {
			pause_text.text = "Pausing in 2...";
			transform.DOMove(Vector3.zero, 1f).SetRelative().OnComplete(() => {
				pause_text.text = "Pausing in 1...";
				transform.DOMove(Vector3.zero, 1f).SetRelative().OnComplete(() => {
					pause_text.gameObject.SetActive(false);
					pause_menu.GetComponent<PauseMenu>().NetworkPause();

					// The peer that asked for the pause can resume at once; the other gets its
					// resume button only after five more seconds. SetUpdate(true) makes that timer
					// ignore Time.timeScale so it still runs if the time scale has changed.
					if (isIPaused) {
						pause_menu.GetComponent<PauseMenu>().NetworkShowPauseButton();
						canUnpause = true;
					} else {
						transform.DOMove(Vector3.zero, 5f).SetRelative().
						SetUpdate(true).OnComplete(() => {
							pause_menu.GetComponent<PauseMenu>().NetworkShowPauseButton();
							canUnpause = true;
						});
					}

					// isPausing is cleared only at the end of the countdown, so NetworkPause and
					// NetworkUnpause are ignored until then.
					isPausing = false;
					isPaused = true;
				});
			});
		});
	}

	void Unpause() {
		canUnpause = false;
		// Kills every tween on this transform, including a pending five-second resume-button timer
		// from Pause, so it cannot show the button again after the resume.
		transform.DOKill();

		pause_menu.GetComponent<PauseMenu>().NetworkHidePauseButton();
		pause_text.gameObject.SetActive(true);
		pause_text.text = "Resuming in 3...";

		// These timers ignore Time.timeScale (SetUpdate(true)), so the resume countdown runs even
		// if the time scale has changed.
		transform.DOMove(Vector3.zero, 1f).SetRelative().SetUpdate(true).OnComplete(() => {
			pause_text.text = "Resuming in 2...";
			transform.DOMove(Vector3.zero, 1f).SetRelative().SetUpdate(true).OnComplete(() => {
				pause_text.text = "Resuming in 1...";
				transform.DOMove(Vector3.zero, 1f).SetRelative().SetUpdate(true).OnComplete(() => {
					pause_text.gameObject.SetActive(false);
					pause_menu.GetComponent<PauseMenu>().NetworkUnpause();

					isPaused = false;
					isIPaused = false;
					isPausing = false;
				});
			});
		});
	}

	public override void OnServerConnect(NetworkConnection conn) {
		base.OnServerConnect (conn);
		// With the client connected, discovery broadcasting is stopped so no second player finds
		// this host.
		GetComponent<MyBroadCast>().StopBroadcast();

		partner = conn;

		// The host never registers RANDOM_SEED, SUPPORT_ORB, START_GAME or STOP_GAME, since it is
		// the only sender of those; ICEWALL is handled only here, on the host.
		partner.RegisterHandler ((short)NetworkID.PLAYER_MOVEMENT, PlayerMovement);
		partner.RegisterHandler ((short)NetworkID.NETWORK_SPAWN, SpawnNetworkObject);
		partner.RegisterHandler ((short)NetworkID.TRANSFORM_UPDATE, SyncTransform);
		partner.RegisterHandler ((short)NetworkID.CHILD_TRANSFORM_UPDATE, SyncChildTransform);
		partner.RegisterHandler ((short)NetworkID.DESTROY, SyncDestroy);
		partner.RegisterHandler ((short)NetworkID.TAKE_DAMAGE, SyncDamage);
		partner.RegisterHandler ((short)NetworkID.RIGIDBODY_UPDATE, SyncRigidbody);
		partner.RegisterHandler ((short)NetworkID.ICEWALL, SpawnIcewall);
		partner.RegisterHandler ((short)NetworkID.PLASMA_RING, PlasmaRing);
		partner.RegisterHandler ((short)NetworkID.SPAWN_ID, IDConfirmation);
		partner.RegisterHandler ((short)NetworkID.SANCTUARY, Sanctuary);
		partner.RegisterHandler ((short)NetworkID.READY, SyncReady);
		partner.RegisterHandler ((short)NetworkID.PAUSE, SyncPause);
		partner.RegisterHandler ((short)NetworkID.UNPAUSE, SyncUnpause);
		partner.RegisterHandler ((short)NetworkID.DISCONNECT, SyncDisconnect);

		NetworkWriter writer = new NetworkWriter();
		// Random.Range with ints excludes the upper bound, so the seed is 0 to 1023. The same seed
		// is sent to the client and applied locally so both MyRandom sequences match.
		int seed = UnityEngine.Random.Range(0, 1024);
		writer.StartMessage((short)NetworkID.RANDOM_SEED);
		writer.Write(seed);
		writer.FinishMessage();
		partner.SendWriter(writer, 0);
		MyRandom.InitState(seed);

		isServer = true;

		// ShowOpponent runs while the screen is fully black, hiding the swap from lobby buttons to
		// opponent cubes.
		FadeInOut(() => {
			ShowOpponent();
		}, 0.2f);
	}

	public override void OnClientConnect(NetworkConnection conn) {
		base.OnClientConnect (conn);

		partner = conn;

		// Handlers are registered on this connection only; the client has no ICEWALL handler, so
		// ice walls travel only from client to host.
		partner.RegisterHandler ((short)NetworkID.PLAYER_MOVEMENT, PlayerMovement);
		partner.RegisterHandler ((short)NetworkID.RANDOM_SEED, SetRandomSeed);
		partner.RegisterHandler ((short)NetworkID.NETWORK_SPAWN, SpawnNetworkObject);
		partner.RegisterHandler ((short)NetworkID.SPAWN_ID, IDConfirmation);
		partner.RegisterHandler ((short)NetworkID.TRANSFORM_UPDATE, SyncTransform);
		partner.RegisterHandler ((short)NetworkID.CHILD_TRANSFORM_UPDATE, SyncChildTransform);
		partner.RegisterHandler ((short)NetworkID.DESTROY, SyncDestroy);
		partner.RegisterHandler ((short)NetworkID.TAKE_DAMAGE, SyncDamage);
		partner.RegisterHandler ((short)NetworkID.RIGIDBODY_UPDATE, SyncRigidbody);
		partner.RegisterHandler ((short)NetworkID.SUPPORT_ORB, SpawnSupportOrb);
		partner.RegisterHandler ((short)NetworkID.PLASMA_RING, PlasmaRing);
		partner.RegisterHandler ((short)NetworkID.SANCTUARY, Sanctuary);
		partner.RegisterHandler ((short)NetworkID.READY, SyncReady);
		partner.RegisterHandler ((short)NetworkID.START_GAME, SyncStartGame);
		partner.RegisterHandler ((short)NetworkID.STOP_GAME, SyncStopGame);
		partner.RegisterHandler ((short)NetworkID.PAUSE, SyncPause);
		partner.RegisterHandler ((short)NetworkID.UNPAUSE, SyncUnpause);
		partner.RegisterHandler ((short)NetworkID.DISCONNECT, SyncDisconnect);

		FadeInOut(() => {
			ShowOpponent();

			// The client is also moved to the far end of the lobby once the screen is black.
			MovePlayerLobby();
		}, 0.2f);
	}

	void MovePlayerLobby() {
		// Mirrors the client's rig and the lobby UI across the z = 0 plane and turns each 180
		// degrees about y, so the client faces the host. For example, a rig at z = -3 ends up at z
		// = 3, facing the other way.
		Transform player = ctrEye.transform.root;

		Vector3 temp = player.transform.position;

		temp.z *= -1;
		player.transform.position = temp;

		player.Rotate(new Vector3(0f, 180f, 0f));

		temp = hover.transform.position;
		temp.z *= -1;
		hover.transform.position = temp;
		hover.transform.Rotate(0f, 180f, 0f, Space.World);

		start_text.transform.Rotate(0f, 180f, 0f, Space.World);

		temp = pause_menu.transform.position;
		temp.z *= -1;
		pause_menu.transform.position = temp;
		pause_menu.transform.Rotate(0f, 180f, 0f, Space.World);

		temp = end_menu.transform.position;
		temp.z *= -1;
		end_menu.transform.position = temp;
		end_menu.transform.Rotate(0f, 180f, 0f, Space.World);
	}

	void ShowOpponent() {
		// The cubes stand in for the opponent's head and hands; PlayerMovement moves them every
		// time a movement message arrives.
		ctrCube.SetActive(true);
		leftCube.SetActive(true);
		rightCube.SetActive(true);

		stop.SetActive(false);

		host.SetActive(false);
		join.SetActive(false);

		ready.SetActive(true);
		ready.GetComponent<GameButtonUI>().FadeIn(() => {});

		disconnect.SetActive(true);
		disconnect.GetComponent<GameButtonUI>().FadeIn(() => {});

		mainmenu.SetActive(false);

		start_text.gameObject.SetActive(false);

		// The loading circle copy is removed once a partner has joined.
		if (lc) Destroy(lc);
	}

	void StartGame() {
		start_text.gameObject.SetActive(false);
		playerHP.BlueWallHealth.SetActive(true);
		playerHP.RedWallHealth.SetActive(true);
		armHP.gameObject.SetActive(true);
		rightHand.transform.Find("SupportDisplay").gameObject.SetActive(true);

		shieldGesture.GestureEnabled = true;

		playerHP.StartGame();

		// The host stands at z = -8.47 and the client at the mirrored z = 8.47.
		Vector3 startPosition = new Vector3(0f, 2f, -8.47f);

		if (isServer) {
			ctrEye.transform.root.position = startPosition;

			// Lights of a player's own colour aim at that player's head, and the opponent's colour
			// at the cube for the opponent's head; which colour is which depends on isServer.
			foreach (LightShaftFaceObject x in blueLights) {
				x.target = ctrEye.transform;
			}
			foreach (LightShaftFaceObject x in redLights) {
				x.target = ctrCube.transform;
			}
		} else {
			startPosition.z *= -1f;
			ctrEye.transform.root.position = startPosition;

			foreach (LightShaftFaceObject x in redLights) {
				x.target = ctrEye.transform;
			}
			foreach (LightShaftFaceObject x in blueLights) {
				x.target = ctrCube.transform;
			}
		}

		// Lobby UI is destroyed, not hidden, so these objects are gone for the rest of the match.
		Destroy(start_text.gameObject);
		Destroy(ready);
		Destroy(host);
		Destroy(join);
		Destroy(mainmenu);
		Destroy(disconnect);
		Destroy(hover);
		// Also set on the host in Update when the countdown begins; on the client this is where
		// gameStarted first becomes true.
		gameStarted = true;
	}

	void FadeInOut(TweenCallback fn, float fade_dur) {
		// Black overlays are added to all three canvases and faded in and back out over fade_dur
		// each, then destroyed.
		Image img_right = Instantiate(black_fade, rightCanvas.transform).GetComponent<Image>();
		img_right.DOFade(1f, fade_dur).OnComplete(() => {
			img_right.DOFade(0f, fade_dur).OnComplete(() => {
				Destroy(img_right.gameObject);
			});
		});

		Image img_left = Instantiate(black_fade, leftCanvas.transform).GetComponent<Image>();
		img_left.DOFade(1f, fade_dur).OnComplete(() => {
			img_left.DOFade(0f, fade_dur).OnComplete(() => {
				Destroy(img_left.gameObject);
			});
		});
		
		Image img_ctr = Instantiate(black_fade, ctrCanvas.transform).GetComponent<Image>();
		img_ctr.DOFade(1f, fade_dur).OnComplete(() => {
			// fn runs only from the centre overlay, at the moment the screen is fully black, so
			// for 0.2 s the callback fires at 0.2 s and the screen is clear again at 0.4 s.
			fn.Invoke();
			img_ctr.DOFade(0f, fade_dur).OnComplete(() => {
				Destroy(img_ctr.gameObject);
			});
		});
	}

	void FadeIn(TweenCallback fn, float fade_dur) {
		// Fades to black without fading back, for callers that leave the scene in fn.
		Image img_right = Instantiate(black_fade, rightCanvas.transform).GetComponent<Image>();
		img_right.DOFade(1f, fade_dur);

		Image img_left = Instantiate(black_fade, leftCanvas.transform).GetComponent<Image>();
		img_left.DOFade(1f, fade_dur);
		
		Image img_ctr = Instantiate(black_fade, ctrCanvas.transform).GetComponent<Image>();
		img_ctr.DOFade(1f, fade_dur).OnComplete(() => {
			fn.Invoke();
		});
	}

	void StartGameCountdown(TweenCallback fn) {
		GameObject go2D = GameObject.Find("2DSounds");
		// Announcer clips are played in reverse index order, 2, 1, 0, to match "3, 2, 1".
		// Random.Range(0, 2) picks clip 0 or 1 for the match start.
		SFXManager.PlaySFX(go2D, SFXManager.instance.AnnoucerCountDownSFXList[2]);

		start_text.gameObject.SetActive(true);
		start_text.text = "Starting in 3...";

		// The timers are tweens on start_text's transform, so start_text.transform.DOKill() in
		// Update or SyncStopGame cancels the whole countdown and fn never runs.
		start_text.transform.DOMove(Vector3.zero, 0f).SetRelative().SetDelay (1f).OnComplete(() => {
			SFXManager.PlaySFX(go2D, SFXManager.instance.AnnoucerCountDownSFXList[1]);
			start_text.text = "Starting in 2...";
			start_text.transform.DOMove(Vector3.zero, 0f).SetRelative().SetDelay (1f).OnComplete(() => {
				SFXManager.PlaySFX(go2D, SFXManager.instance.AnnoucerCountDownSFXList[0]);
				start_text.text = "Starting in 1...";
				start_text.transform.DOMove(Vector3.zero, 0f).SetRelative().SetDelay (1f).OnComplete(() => {
					SFXManager.PlaySFX(go2D, SFXManager.instance.AnnoucerOpenMatchSFXList[Random.Range(0, 2)]);
					fn.Invoke();
				});
			});
		});
	}

	void MonolithTween(bool blue, bool open) {
		// blue picks the host's monolith and lights; otherwise the client's red monolith and pink
		// lights.
		Transform monolith = blue ? monolith_blue : monolith_red;
		GameObject light1 = blue ? blue_light1 : pink_light1;
		GameObject light2 = blue ? blue_light2 : pink_light2;

		// Running tweens are killed first so a quick second toggle does not fight a half-finished
		// open or close.
		monolith.GetChild(0).DOKill();
		monolith.GetChild(1).DOKill();
		monolith.GetChild(2).GetComponent<Renderer>().DOKill();

		if (open) {
			// Opening slides the two door children apart to local x of 1.75 and -1.75, fades the
			// glow in after the doors finish, then flips the lights.
			monolith.GetChild(0).DOLocalMoveX(1.75f, 0.5f).SetEase(Ease.InOutSine);
			monolith.GetChild(1).DOLocalMoveX(-1.75f, 0.5f).SetEase(Ease.InOutSine);
			monolith.GetChild(2).GetComponent<Renderer>().material.DOFade(0.7f, 0.3f).SetDelay(0.5f).OnComplete(() => {
				light1.SetActive(!light1.activeSelf);
				light2.SetActive(!light2.activeSelf);
			});
		}
		else {
			// The lights are flipped, not set, so they stay correct only if every open is followed
			// by a close.
			light1.SetActive(!light1.activeSelf);
			light2.SetActive(!light2.activeSelf);
			monolith.GetChild(2).GetComponent<Renderer>().material.DOFade(0f, 0.3f);
			// Closing fades the glow first, and the doors start sliding back 0.3 s later.
			monolith.GetChild(0).DOLocalMoveX(0f, 0.5f).SetEase(Ease.InOutSine).SetDelay (0.3f);
			monolith.GetChild(1).DOLocalMoveX(0f, 0.5f).SetEase(Ease.InOutSine).SetDelay (0.3f);
		}
	}

	void DisconnectToMainMenu() {
		// If the game is paused, the pause menu is resumed first so this peer is not left paused
		// after leaving.
		if (isPaused) {
			pause_menu.GetComponent<PauseMenu>().NetworkUnpause();
		}

		FadeIn(
			() => {
				partner.Disconnect();
				// Destroy(this) removes only this component before the manager shuts down and the
				// menu scene loads.
				Destroy(this);
				NetworkManager.Shutdown();
				SceneManager.LoadScene("MainMenu");
			}, 0.3f
		);
	}

	public void NetworkSpawn(GameObject go) {
		//Network Spawn utilises NetworkWrite to write a message to NetworkClient that says 
		//"Hey create a prefab for me please", and give it an ID so that it can store it inside a Map
		//so that I can actually access it

		if (partner == null) return;

		NetworkWriter writer = new NetworkWriter();

		//Temporary workaround: Forcefully prevent client from spawning something that is Server Authority
		if (!isServer && go.GetComponent<MyNetworkObject>().ServerAuthority) {
			return;
		}

		writer.StartMessage((short)NetworkID.NETWORK_SPAWN);

		// The sender's local ID is recorded before the message goes out. The partner's ID for it
		// arrives later in a SPAWN_ID reply, and until then the update senders skip this object.
		networkObjects[id_counter] = go;
		networkObjectIDs[go.GetInstanceID()] = id_counter;

		writer.Write(id_counter++);
		writer.Write(go.GetComponent<MyNetworkObject>().ServerAuthority);
		int identity = 0;

		string oName = go.name;
		// Instantiated copies carry "(Clone)" in their names; stripping it gives the prefab name,
		// whose index in networkSpawnables is sent as the identity. Both peers must list the same
		// prefabs in the same order.
		oName = oName.Replace("(Clone)", string.Empty);

		for (; identity < networkSpawnables.Count; ++identity) {
			if (networkSpawnables[identity].name == oName) {
				break;
			}
		}

		// With no matching prefab, no message is sent.
		if (identity == networkSpawnables.Count) {
			return;
		}
		writer.Write(identity);

		writer.Write(go.transform.position);
		writer.Write(go.transform.rotation);
		writer.Write(go.layer);

		writer.FinishMessage();
		partner.SendWriter(writer, 0);
	}

	public void NetworkSpawnSupportOrb(GameObject go, int orb_id) {
		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.SUPPORT_ORB);
		// SUPPORT_ORB sends the sender's current ID directly; the client spawns the orb through
		// SupportSpawner and answers with SPAWN_ID like a normal spawn.
		writer.Write(id_counter);
		writer.Write(orb_id);
		writer.Write(go.transform.position);
		writer.FinishMessage();

		networkObjects[id_counter] = go;
		networkObjectIDs[go.GetInstanceID()] = id_counter++;

		partner.SendWriter(writer, 0);
	}

	/// <summary>
	/// Ice walls are not tracked in the ID maps, so they cannot be moved or destroyed through the
	/// network afterwards.
	/// </summary>
	public void NetworkSpawnIcewall(Vector3 pos, Quaternion rot) {
		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.ICEWALL);
		writer.Write(pos);
		writer.Write(rot);
		writer.FinishMessage();

		partner.SendWriter(writer, 0);
	}

	public void NetworkTransformUpdate(GameObject go, bool updateRotation = false, bool updateScale = false) {
		// Objects that were never spawned through the network are ignored, as are ones whose
		// SPAWN_ID reply has not arrived yet.
		if (partner == null || !networkObjectIDs.ContainsKey(go.GetInstanceID())) return;

		int id = networkObjectIDs[go.GetInstanceID()];
		if (!networkIDRelation.ContainsKey(id)) return;

		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.TRANSFORM_UPDATE);
		
		// The partner's ID is written, not our own, so the receiver can index its own
		// networkObjects directly.
		writer.Write(networkIDRelation[id]);
		writer.Write(updateRotation);
		writer.Write(updateScale);
		// The two flags tell SyncTransform whether a rotation and a scale follow the position.
		writer.Write(go.layer);

		writer.Write(go.transform.position);
		if (updateRotation) {
			writer.Write(go.transform.rotation);
		}
		if (updateScale) {
			writer.Write(go.transform.localScale);		
		}
		writer.FinishMessage();

		partner.SendWriter(writer, 0);
	}

	/// <summary>
	/// childID is an index into the parent's transform children and must match on both peers; the
	/// values sent are local to the parent.
	/// </summary>
	public void NetworkChildTransformUpdate(GameObject parent, GameObject go, int childID, bool updateRotation = false, bool updateScale = false) {
		if (partner == null || !networkObjectIDs.ContainsKey(parent.GetInstanceID())) return;

		int id = networkObjectIDs[parent.GetInstanceID()];
		if (!networkIDRelation.ContainsKey(id)) return;

		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.CHILD_TRANSFORM_UPDATE);
		
		writer.Write(networkIDRelation[id]);
		writer.Write(childID);
		writer.Write(updateRotation);
		writer.Write(updateScale);
		writer.Write(go.layer);

		writer.Write(go.transform.localPosition);
		if (updateRotation) {
			writer.Write(go.transform.localRotation);
		}
		if (updateScale) {
			writer.Write(go.transform.localScale);		
		}
		writer.FinishMessage();

		partner.SendWriter(writer, 0);
	}

	public void NetworkRigidbodyUpdate(GameObject go, bool updateRotation = false) {
		if (partner == null || !networkObjectIDs.ContainsKey(go.GetInstanceID())) return;

		int id = networkObjectIDs[go.GetInstanceID()];
		if (!networkIDRelation.ContainsKey(id)) return;

		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.RIGIDBODY_UPDATE);

		writer.Write(networkIDRelation[id]);
		writer.Write(updateRotation);
		// Position and velocity are always sent; rotation and angular velocity follow only when
		// updateRotation is set, and SyncRigidbody reads them under the same flag.
		writer.Write(go.GetComponent<Rigidbody>().useGravity);
		writer.Write(go.transform.position);
		writer.Write(go.GetComponent<Rigidbody>().velocity);

		if (updateRotation) {
			writer.Write(go.transform.rotation);
			writer.Write(go.GetComponent<Rigidbody>().angularVelocity);
		}

		writer.FinishMessage();

		partner.SendWriter(writer, 0);
	}

	//Only works if SyncDestroy is registered
	public void NetworkDestroy(GameObject go) {
		// A destroyed or null object is skipped, since Unity objects test false once destroyed.
		if (!go) {
			return;
		}

		// Only the partner's copy is destroyed here; the local object and its map entries are left
		// to the caller.
		if (!networkObjectIDs.ContainsKey(go.GetInstanceID())) return;
		
		int id = networkObjectIDs[go.GetInstanceID()];
		if (!networkIDRelation.ContainsKey(id)) return;

		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.DESTROY);

		writer.Write(networkIDRelation[id]);

		writer.FinishMessage();
		partner.SendWriter(writer, 0);
	}

	public void NetworkDamage(int dmg, int side) {
		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.TAKE_DAMAGE);

		// Side 0 selects the blue wall in SyncDamage; any other value selects red.
		writer.Write(side);
		writer.Write(dmg);

		writer.FinishMessage();
		partner.SendWriter(writer, 0);
	}

	public void NetworkPlasmaRing(GameObject go) {
		if (!networkObjectIDs.ContainsKey(go.GetInstanceID())) return;

		int id = networkObjectIDs[go.GetInstanceID()];
		if (!networkIDRelation.ContainsKey(id)) return;

		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.PLASMA_RING);

		// Finds the partner's copy through the ID link; the receiver calls LandedCallback on its
		// ConcentratedPlasma.
		writer.Write(networkIDRelation[id]);

		writer.FinishMessage();
		partner.SendWriter(writer, 0);
	}

	public void NetworkSanctuary(int side, int action) {
		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.SANCTUARY);

		// side 0 is blue and anything else red; action 0 starts the heal particles and anything
		// else stops them.
		writer.Write(side);
		writer.Write(action);

		writer.FinishMessage();
		partner.SendWriter(writer, 0);
	}

	void NetworkStartGame() {
		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.START_GAME);
		writer.FinishMessage();

		partner.SendWriter(writer, 0);
	}

	void NetworkStopGame() {
		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.STOP_GAME);
		writer.FinishMessage();

		partner.SendWriter(writer, 0);
	}

	public void NetworkPauseToggle() {
		// Pausing is ignored before the match starts and after it has ended.
		if (!gameStarted) return;
		if (playerHP.IsGameOver()) return;

		if (isPaused) {
			// Once paused, the peer that asked for the pause may resume at once; the other must
			// wait until canUnpause is set.
			if (!isIPaused && !canUnpause) return;
			NetworkUnpause();
		} else {
			NetworkPause();
		}
	}

	void NetworkPause() {
		// Both ends begin the same countdown: this peer through Pause here, the partner through
		// SyncPause, which also sets isPausing.
		if (isPausing) return;

		isPausing = true;
		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.PAUSE);
		writer.FinishMessage();

		partner.SendWriter(writer, 0);

		isIPaused = true;
		Pause();
	}

	void NetworkUnpause() {
		if (isPausing) return;

		isPausing = true;
		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.UNPAUSE);
		writer.FinishMessage();

		partner.SendWriter(writer, 0);

		Unpause();
	}

	public void NetworkExitToMainMenu() {
		// hostJoinPressed doubles as a run-once guard so repeated presses do not send several
		// DISCONNECT messages.
		if (!hostJoinPressed) return;

		hostJoinPressed = false;

		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.DISCONNECT);
		writer.FinishMessage();

		// DISCONNECT goes out before the local teardown so the partner learns of it while the
		// connection is still open.
		partner.SendWriter(writer, 1);	

		DisconnectToMainMenu();
	}

	public void NetworkExitReload() {
		if (!hostJoinPressed) return;

		hostJoinPressed = false;

		NetworkWriter writer = new NetworkWriter();
		writer.StartMessage((short)NetworkID.DISCONNECT);
		writer.FinishMessage();

		partner.SendWriter(writer, 1);	
		// Like NetworkExitToMainMenu, but reloads the "Network 2" scene instead of the main menu.
		FadeInOut(
			() => {
				partner.Disconnect();
				Destroy(this);
				NetworkManager.Shutdown();
				SceneManager.LoadScene("Network 2");
			}, 0.3f
		);
	}


	void Update() {

		// Only the host can reach this branch, since only it tracks both ready flags. It tells the
		// client to start, runs its own countdown and spawns blue elements.
		if (serverReady && clientReady && !gameStarted) {
			
			NetworkStartGame();

			StartGameCountdown(() => {

				FadeInOut(() => {
					GameObject.Find("ElementManager").GetComponent<ElementSpawner>().InitBlueSpawn();

					StartGame();
				}, 0.2f);
			});

			// Set at once, not after the countdown, so this branch fires only once.
			gameStarted = true;
		} else if (gameStarted) {
			// If either player un-readies during the countdown, the host kills the countdown
			// tweens and sends STOP_GAME so the client does too.
			if (!serverReady || !clientReady) {
				if (isServer) {
					gameStarted = false;
					start_text.transform.DOKill();
					start_text.gameObject.SetActive(false);

					NetworkStopGame();
				}
			}
		}

		// Every frame, while connected, the local head and hand poses are sent to the partner on
		// channel 1, positions first and then rotations.
		if (partner == null) return;

        NetworkWriter writer = new NetworkWriter();

        writer.StartMessage((short)NetworkID.PLAYER_MOVEMENT);
		writer.Write(ctrEye.transform.position);
		writer.Write(leftHand.transform.position);
		writer.Write(rightHand.transform.position);

		writer.Write(ctrEye.transform.rotation);
		writer.Write(leftHand.transform.rotation);
		writer.Write(rightHand.transform.rotation);
        writer.FinishMessage();

		partner.SendWriter(writer, 1);
    }

	void PlayerMovement(NetworkMessage msg) {
		// Reads the three positions and then the three rotations in the order Update writes them,
		// and applies them to the opponent cubes.
		Vector3 pos = msg.reader.ReadVector3();
		ctrCube.transform.position = pos;

		pos = msg.reader.ReadVector3();
		leftCube.transform.position = pos;
		
		pos = msg.reader.ReadVector3();
		rightCube.transform.position = pos;

		Quaternion rot = msg.reader.ReadQuaternion();
		ctrCube.transform.rotation = rot;

		rot = msg.reader.ReadQuaternion();
		leftCube.transform.rotation = rot;

		rot = msg.reader.ReadQuaternion();
		rightCube.transform.rotation = rot;
	}

	void SetRandomSeed(NetworkMessage msg) {
		int seed = msg.reader.ReadInt32();
		MyRandom.InitState(seed);
	}

	void IDConfirmation(NetworkMessage msg) {
		int sourceID = msg.reader.ReadInt32();
		int targetID = msg.reader.ReadInt32();

		// Completes the link for an object this peer spawned: sourceID is our local key and
		// targetID the partner's, after which the update senders can name it.
		networkIDRelation[sourceID] = targetID;
	}

	void SpawnNetworkObject(NetworkMessage msg) {
		int id = msg.reader.ReadInt32();
		bool serverAuthority = msg.reader.ReadBoolean();
		int identity = msg.reader.ReadInt32();
		Vector3 pos = msg.reader.ReadVector3();
		Quaternion rot = msg.reader.ReadQuaternion();
		int oLayer = msg.reader.ReadInt32();

		// identity indexes networkSpawnables directly, which relies on both peers having the same
		// prefab list.
		GameObject go = Instantiate(networkSpawnables[identity], pos, rot);

		//Network Objects will not be interactable
		if (serverAuthority) {
			// Server-authority objects go through DeactivateSpawn; for others the MyNetworkObject
			// component is just disabled.
			go.GetComponent<MyNetworkObject>().DeactivateSpawn();
		} else {
			go.GetComponent<MyNetworkObject>().enabled = false;
		}

		//Disable Outgoing Updates
		MyTransformSync oTS = go.GetComponent<MyTransformSync>();
		// Outgoing sync is turned off on the copy so it does not send its own transform back to
		// the owner.
		if (oTS) {
			oTS.enabled = false;
		}

		go.layer = oLayer;
		go.GetComponent<MyNetworkObject>().RemoveLocalPlayer();

		// The copy gets the next local ID. networkIDRelation maps that ID to the sender's ID, and
		// the SPAWN_ID reply gives the sender the reverse link. For example, if the sender used ID
		// 0 and our counter is at 3, we store relation[3] = 0 and reply (0, 3), and the sender
		// stores relation[0] = 3.
		networkObjects[id_counter] = go;
		networkObjectIDs[go.GetInstanceID()] = id_counter;

		networkIDRelation[id_counter] = id;

		NetworkWriter writer = new NetworkWriter();

		//Received SPAWN Request from the partner
		//Sending back the ID that they had pointed, so they can receive the target end
		writer.StartMessage((short)NetworkID.SPAWN_ID);
		writer.Write(id);				//source
		writer.Write(id_counter++);		//target
		
		writer.FinishMessage();
		partner.SendWriter(writer, 0);
	}

	void SpawnIcewall(NetworkMessage msg) {
		Vector3 pos = msg.reader.ReadVector3();
		Quaternion rot = msg.reader.ReadQuaternion();

		Instantiate(icewall, pos, rot);
	}

	void SyncTransform(NetworkMessage msg) {
		int id = msg.reader.ReadInt32();

		//If FALSE, pretends that the packet is processed <//>
		if (!networkObjects.ContainsKey(id)) {
			return;
		}

		//Causes the same outcome as the above statement
		if (!networkObjects[id]) {
			return;
		}

		bool updateRotation = msg.reader.ReadBoolean();
		bool updateScale = msg.reader.ReadBoolean();
		int oLayer = msg.reader.ReadInt32();
		Vector3 pos = msg.reader.ReadVector3();
		
		networkObjects[id].layer = oLayer;
		networkObjects[id].transform.position = pos;

		// Rotation and scale are read only when the flags say they were written, in the same order
		// as NetworkTransformUpdate.
		if (updateRotation) {
			Quaternion rot = msg.reader.ReadQuaternion();
			networkObjects[id].transform.rotation = rot;
		}

		if (updateScale) {
			Vector3 scale = msg.reader.ReadVector3();
			networkObjects[id].transform.localScale = scale;
		}
	}

	void SyncChildTransform(NetworkMessage msg) {
		int id = msg.reader.ReadInt32();

		//If FALSE, pretends that the packet is processed <//>
		if (!networkObjects.ContainsKey(id)) {
			return;
		}

		if (!networkObjects[id]) {
			return;
		}

		int childID = msg.reader.ReadInt32();
		bool updateRotation = msg.reader.ReadBoolean();
		bool updateScale = msg.reader.ReadBoolean();
		int oLayer = msg.reader.ReadInt32();
		Vector3 pos = msg.reader.ReadVector3();


		//Will throw an out of bounds exception anyway
		if (childID >= networkObjects[id].transform.childCount) {
			return;
		}

		GameObject go = networkObjects[id].transform.GetChild(childID).gameObject;

		//Causes the same outcome as the above statement
		if (go == null) {
			return;
		}

		go.layer = oLayer;
		go.transform.localPosition = pos;

		// Local rotation and scale follow under the same flags as in NetworkChildTransformUpdate.
		if (updateRotation) {
			Quaternion rot = msg.reader.ReadQuaternion();
			go.transform.localRotation = rot;
		}

		if (updateScale) {
			Vector3 scale = msg.reader.ReadVector3();
			go.transform.localScale = scale;
		}
	}

	void SyncDestroy(NetworkMessage msg) {
		int id = msg.reader.ReadInt32();

		//If FALSE, pretends that the packet is processed <//>
		if (!networkObjects.ContainsKey(id)) {
			return;
		}

		// Both ID map entries are removed whether or not the GameObject still exists, so later
		// updates for this ID are ignored.
		GameObject go = networkObjects[id];
		if (go) {
			networkObjectIDs.Remove(go.GetInstanceID());
			Destroy(go);
		}
		networkObjects.Remove(id);
	}

	void SyncDamage(NetworkMessage msg) {
		int side = msg.reader.ReadInt32();
		int dmg = msg.reader.ReadInt32();

		if (side == 0) {
			// Damage from the partner is applied to the side it names: 0 for blue, anything else
			// for red.
			playerHP.BlueTakeDamage(dmg, false);
		} else {
			playerHP.RedTakeDamage(dmg, false);
		}
	}

	void SyncRigidbody(NetworkMessage msg) {
		int id = msg.reader.ReadInt32();

		if (!networkObjects.ContainsKey(id)) {
			return;
		}

		if (!networkObjects[id]) {
			return;
		}

		bool updateRotation = msg.reader.ReadBoolean();
		bool useGravity = msg.reader.ReadBoolean();
		Vector3 pos = msg.reader.ReadVector3();
		Vector3 velocity = msg.reader.ReadVector3();

		GameObject go = networkObjects[id];

		// Position and velocity are applied together, and gravity is set from the sender, so the
		// copy keeps moving between updates.
		go.transform.position = pos;
		go.GetComponent<Rigidbody>().velocity = velocity;
		go.GetComponent<Rigidbody>().useGravity = useGravity;

		if (updateRotation) {
			Quaternion rot = msg.reader.ReadQuaternion();
			Vector3 angVel = msg.reader.ReadVector3();

			go.transform.rotation = rot;
			go.GetComponent<Rigidbody>().angularVelocity = angVel;
		}
	}

	void SpawnSupportOrb(NetworkMessage msg) {
		int svrID = msg.reader.ReadInt32();
		int orb_id = msg.reader.ReadInt32();
		Vector3 pos = msg.reader.ReadVector3();

		// The orb is created locally at the sent position and registered under a new local ID, the
		// same way SpawnNetworkObject does it.
		GameObject go = supportSpawner.ClientSpawnOrb(pos, orb_id);

		//Create Orb
		networkObjects[id_counter] = go;
		networkObjectIDs[go.GetInstanceID()] = id_counter;

		networkIDRelation[id_counter] = svrID;

		NetworkWriter writer = new NetworkWriter();

		//Received SPAWN Request from the partner
		//Sending back the ID that they had pointed, so they can receive the target end
		writer.StartMessage((short)NetworkID.SPAWN_ID);
		writer.Write(svrID);				//source
		writer.Write(id_counter++);		//target
		writer.FinishMessage();

		partner.SendWriter(writer, 0);
	}

	void PlasmaRing(NetworkMessage msg) {
		int id = msg.reader.ReadInt32();
		if (!networkObjects.ContainsKey(id)) {
			return;
		}

		if (!networkObjects[id]) {
			return;
		}

		GameObject go = networkObjects[id];

		// Triggers the landing behaviour on this peer's copy of the plasma object.
		go.GetComponent<ConcentratedPlasma>().LandedCallback();
	}

	void Sanctuary(NetworkMessage msg) {
		int side = msg.reader.ReadInt32();
		int action = msg.reader.ReadInt32();

		if (side == 0) {
			//BLUE SIDE
			if (action == 0) {
				blue_heal.StartParticle(false);
			} else {
				blue_heal.StopParticle(false);
			}
		} else {
			//RED SIDE
			if (action == 0) {
				red_heal.StartParticle(false);
			} else {
				red_heal.StopParticle(false);
			}
		}
	}

	void SyncReady(NetworkMessage msg) {
		// The mirror of Ready: the host tracks the client's ready flag and opens or closes red;
		// the client opens or closes blue for the host.
		if (isServer) {
			clientReady = !clientReady;
			MonolithTween(false, red_open = !red_open);
		} else {
			MonolithTween(true, blue_open = !blue_open);
		}
	}

	void SyncStartGame(NetworkMessage msg) {
		// The client runs the same countdown as the host but spawns red elements.
		StartGameCountdown(() => {

			FadeInOut(() => {
				GameObject.Find("ElementManager").GetComponent<ElementSpawner>().InitRedSpawn();

				StartGame();
			}, 0.2f);
		});
	}

	void SyncStopGame(NetworkMessage msg) {
		// Killing the tweens on start_text's transform cancels the countdown chain before its
		// callback can start the game.
		start_text.transform.DOKill();
		start_text.gameObject.SetActive(false);
		gameStarted = false;
	}

	void SyncPause(NetworkMessage msg) {
		// isPausing is set as in NetworkPause, so neither side can start another pause or unpause
		// until this countdown ends.
		isPausing = true;
		Pause();
	}

	void SyncUnpause(NetworkMessage msg) {
		isPausing = true;
		Unpause();
	}

	//INTENDED TO REFRESH FOR A FRESH MATCH
	void SyncDisconnect(NetworkMessage msg) {
		// If the partner leaves mid-match, this peer is declared the winner: blue on the host, red
		// on the client. Any pause is lifted first.
		if (gameStarted) {
			isPausing = true;

			if (isPaused) {
				transform.DOKill();

				pause_menu.GetComponent<PauseMenu>().NetworkHidePauseButton();
				pause_menu.GetComponent<PauseMenu>().NetworkUnpause();
			}

			partner.Disconnect();
			Destroy(this);
			NetworkManager.Shutdown();

			WinLoseLogic.PLAYER winner = (isServer) ? WinLoseLogic.PLAYER.BLUE : WinLoseLogic.PLAYER.RED;
			playerHP.gameObject.GetComponent<WinLoseLogic>().SetWinner(winner, winner);
		} else {
			// Before the match, the partner leaving sends this peer back to a fresh "Network 2"
			// scene after a fade.
			FadeIn(
				() => {
					partner.Disconnect();
					Destroy(this);
					NetworkManager.Shutdown();
					SceneManager.LoadScene("Network 2");
				}, 0.3f
			);
		}
	}
}
