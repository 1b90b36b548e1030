using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        // Where the two players' processes meet: the host's TCP port (NetworkManager.networkPort) and the UDP port of its
        // announcement (MyBroadCast.broadcastPort), both on this machine.
        public static int NetworkPort = 7777, BroadcastPort = 47777;

        // "Network 2": two players, each in a process of its own, in the arena. In the lobby each chooses Host or Join;
        // the host announces itself, the joining player hears it and connects, and both see the other's head and hands.
        // The host plays blue (z < 0), the one who joined red, turned round to z > 0. Ready on both starts the match;
        // spells, damage, pauses and leaving go over the connection.
        static void NetworkMatch()
        {
            var (arena, end, eyes) = Battle();
            var support = GameObject.Find("SupportManager").GetComponent<SupportSpawner>();
            support.enabled = true; // the host's spawner sends its orbs to the other player's, which spawns them
            var balls = GameObject.Find("BallManager").GetComponent<BallManager>();

            var go = Make("NetworkManager");
            var net = go.Add<MyNetworkManager>();
            net.networkPort = NetworkPort;
            go.Add<MyBroadCast>().broadcastPort = BroadcastPort;

            var eye = OVRHandData.centerEye;
            var space = eye.parent;
            net.ctrEye = eye.gameObject;
            net.leftHand = space.Find("LeftHandAnchor").gameObject;
            net.rightHand = space.Find("RightHandAnchor").gameObject;
            net.ctrCube = Mesh("OpponentHead", null);
            Head(net.ctrCube.transform, HeadshotModifier.Sides.Not_Mine);
            net.leftCube = Mesh("OpponentLeftHand", null);
            net.rightCube = Mesh("OpponentRightHand", null);
            (net.leftCanvas, net.rightCanvas, net.ctrCanvas) = eyes;
            net.black_fade = Engine.Prefab("BlackFade");
            net.black_fade.Add<Image>().color = new Color(0f, 0f, 0f, 0f);

            // The lobby in front of the player (turned round with the player who joins): Host, Join and Main menu; Stop
            // while hosting or searching; Ready and Disconnect once connected.
            var lobby = Make("Hover").transform;
            lobby.position = new Vector3(0f, 0f, -7.8f);
            net.hover = lobby.gameObject;
            net.host = NetButton("HostButton", lobby, -0.6f, 1.3f, net.Host, true);
            net.join = NetButton("JoinButton", lobby, 0f, 1.3f, net.Client, true);
            net.mainmenu = NetButton("MainMenuButton", lobby, 0.6f, 1.3f, net.MainMenu, true);
            net.stop = NetButton("StopButton", lobby, 0f, 1.3f, net.StopBroadcast, false);
            net.disconnect = NetButton("DisconnectButton", lobby, 0.3f, 1.3f, net.NetworkExitReload, false);
            net.ready = NetButton("ReadyButton", lobby, -0.3f, 1.3f, net.Ready, false);
            // Its press also turns the label (the text under child 4, the wing) to "Unready" and the border (child 5) green.
            var ready = net.ready.Add<ReadyButton>();
            Make("Label", net.ready.transform.GetChild(4), typeof(TextMesh)).GetComponent<TextMesh>().text = "Ready";
            var press = net.ready.GetComponent<GameButtonUI>().Button.GetComponent<VRButton>().onPress;
            press.AddListener(ready.ToggleColor);
            press.AddListener(ready.ChangeText);

            net.start_text = Make("StartText", null, typeof(TextMesh)).GetComponent<TextMesh>();
            net.start_text.transform.position = new Vector3(0f, 2.6f, 0f);
            net.start_text.gameObject.SetActive(false);
            net.pause_text = Make("PauseText", eye, typeof(TextMesh)).GetComponent<TextMesh>();
            net.pause_text.transform.localPosition = new Vector3(0f, 0f, 1f);
            net.pause_text.gameObject.SetActive(false);
            net.loading_circle = Mesh("LoadingCircle", null, new Vector3(0f, 2f, 0f));
            net.loading_circle.SetActive(false);

            // The pause menu at the player's place in the match: Pause, the panel with the way out to the main menu,
            // and Resume, shown once this player may resume.
            var pause = Make("PauseMenu").Add<PauseMenu>();
            pause.transform.position = new Vector3(0f, 0f, -7.8f);
            net.pause_menu = pause.gameObject;
            NetButton("PauseButton", pause.transform, -0.6f, 3f, net.NetworkPauseToggle, true);
            pause.pauseButton = NetButton("ResumeButton", pause.transform, 0.6f, 3f, net.NetworkPauseToggle, false);
            pause.pausePanel = Mesh("PausePanel", pause.transform, new Vector3(0f, 3.4f, 0.1f));
            NetButton("ExitButton", pause.pausePanel.transform, 0f, 0f, net.NetworkExitToMainMenu, true);

            // The end menu: its button (shown by the end screens) leaves for the main menu.
            net.end_menu = Make("EndMenu");
            net.end_menu.transform.position = new Vector3(0f, 0f, -7.8f);
            end.buttonUI = ButtonUI("EndScreenButton", net.end_menu.transform, new Vector3(0f, 3f, 0f), net.NetworkExitToMainMenu, false).gameObject;

            // The monoliths that open when a side is ready (children: the doors, then the screen), with their lights.
            net.monolith_blue = NetMonolith("MonolithBlue", -1f);
            net.monolith_red = NetMonolith("MonolithRed", 1f);
            net.blue_light1 = NetLight("BlueLight1", new Vector3(-5f, 4f, -9f));
            net.blue_light2 = NetLight("BlueLight2", new Vector3(5f, 4f, -9f));
            net.pink_light1 = NetLight("PinkLight1", new Vector3(-5f, 4f, 9f));
            net.pink_light2 = NetLight("PinkLight2", new Vector3(5f, 4f, 9f));
            net.blueLights = NetShafts("BlueLightShaft", -1f);
            net.redLights = NetShafts("RedLightShaft", 1f);

            net.blue_heal = GameObject.Find("BlueSanctuary").GetComponent<SanctuaryEffect>();
            net.red_heal = GameObject.Find("RedSanctuary").GetComponent<SanctuaryEffect>();
            net.playerHP = arena;
            net.supportSpawner = support;
            net.armHP = arena.Player;
            net.shieldGesture = end.gestureShield;

            // What one player's game makes and the other's shows: the spells, which send where they fly, and what they
            // leave behind. The other player's copy of an ice wall answers to the host's.
            var combiner = balls.Overload.GetComponentInChildren<SpellCombiner>();
            net.networkSpawnables = new List<GameObject>();
            foreach (var spell in new[] { balls.Fireball, balls.Frostbite, balls.Explosiveball, balls.Plasmaball, balls.Sparkflash,
                balls.Overload, combiner.BigOverload })
            {
                spell.Add<MyTransformSync>();
                spell.Add<MyRigidbodySync>();
                net.networkSpawnables.Add(spell);
            }
            foreach (var effect in new[] { balls.FireballEffect, balls.FrostbiteEffect, balls.OverloadEffect, balls.ExplosiveballEffect,
                balls.FrostbiteEffect.GetComponent<IcewallEffect>().IcewallExplosion })
            {
                effect.Add<MyNetworkObject>();
                net.networkSpawnables.Add(effect);
            }
            balls.FrostbiteEffect.GetComponent<MyNetworkObject>().ServerAuthority = true;
        }

        // A lobby or pause panel (GameButtonUI) whose VR button calls the network manager; a hidden one is off until the
        // manager or the pause menu turns it on and fades it in.
        static GameObject NetButton(string name, Transform parent, float x, float y, System.Action press, bool shown)
        {
            var ui = ButtonUI(name, parent, new Vector3(x, y, 0f), press, shown).gameObject;
            if (!shown) ui.SetActive(false);
            return ui;
        }

        static Transform NetMonolith(string name, float side)
        {
            var monolith = Make(name).transform;
            monolith.position = new Vector3(4f * side, 1.5f, 9f * side);
            Mesh("LeftDoor", monolith);
            Mesh("RightDoor", monolith);
            Mesh("Screen", monolith).GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, 0f);
            return monolith;
        }

        static GameObject NetLight(string name, Vector3 position)
        {
            var light = Lamp(name, position).gameObject;
            light.SetActive(false);
            return light;
        }

        // The light shafts over a side, which turn to the player standing there.
        static LightShaftFaceObject[] NetShafts(string name, float side)
        {
            var shafts = new LightShaftFaceObject[2];
            for (int i = 0; i < 2; i++)
            {
                shafts[i] = Make(name + (i + 1)).Add<LightShaftFaceObject>();
                shafts[i].transform.position = new Vector3(i == 0 ? -3f : 3f, 6f, 10f * side);
            }
            return shafts;
        }
    }
}
