/*
 * Plays "Network 2" between two processes: the host in this process and a partner process running
 * the same example. Each test picks fresh free ports, starts the partner with timed "--press
 * NAME@SECONDS" and "--show NAME" arguments, loads the scene, and drives its own side with Play,
 * which steps frames at wall-clock pace to keep up with the partner's realtime run. The partner's
 * output lines are collected as they arrive and read with Said and Places to check what the other
 * side showed. The ports are static on Example.Scenes, so FreshPorts runs before the partner
 * starts and before Load. The using declaration kills the partner when the test ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;
using static OVRInput;

// "Network 2" played by two processes: the host in the test process, the player who joins in a process of the example
// started by the test, which presses its buttons at set times and prints what its scene shows (--show).
public class NetworkTests : Game
{
    const float Frame = Example.Scenes.FrameTime;

    // The other player: the example in a process of its own, sharing this test's ports, killed at the end of the test.
    sealed class Partner : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and killed and disposed in Dispose.
        /// </summary>
        readonly Process process;
        /// <summary>
        /// Filled from the output handler threads, so every read and write takes this lock.
        /// </summary>
        readonly List<string> lines = new List<string>();
        /// <summary>
        /// A fresh file for each partner, so its saved prefs never mix with this process's or
        /// another run's; Dispose deletes it.
        /// </summary>
        readonly string prefs = Path.Combine(Path.GetTempPath(), "ballsnatch-partner-" + Guid.NewGuid() + ".txt");

        public Partner(float seconds, params string[] args)
        {
            // Uses the host that runs the tests when DOTNET_HOST_PATH is set, otherwise "dotnet"
            // from the path.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            };
            start.Environment["PLAYERPREFS_PATH"] = prefs;
            // Seconds are formatted invariantly so a fractional time reads like "2.5" in any
            // locale; the test's own arguments come last.
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "BallSnatch.dll"), "Network 2", "--realtime",
                "--seconds", seconds.ToString(CultureInfo.InvariantCulture), "--port", Example.Scenes.NetworkPort.ToString(),
                "--broadcast-port", Example.Scenes.BroadcastPort.ToString() }.Concat(args))
                start.ArgumentList.Add(arg);
            process = Process.Start(start);
            // The handlers are attached before reading begins; a null line marks the end of a
            // stream and is skipped.
            process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            var clock = Stopwatch.StartNew();
            while (!Said("Scene: Network 2") && clock.Elapsed.TotalSeconds < 20) Thread.Sleep(10);
            if (Said("Scene: Network 2")) return;
            // The output is captured first because Dispose kills the process; Dispose runs here
            // because a failing constructor leaves the test's using nothing to dispose.
            var output = Output;
            Dispose();
            Assert.Fail("the partner did not start:\n" + output);
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate while more lines arrive.
        /// </summary>
        public string[] Lines { get { lock (lines) return lines.ToArray(); } }
        public string Output => string.Join("\n", Lines);
        public bool Said(string line) => Lines.Contains(line);

        // Where the partner showed the named object, in the order it printed them.
        public Vector3[] Places(string name) => Lines.Where(l => l.StartsWith(name + ": at (")).Select(l =>
        {
            // Skips the name plus ": at (" (6 characters), e.g. "OpponentHead: at (0.0, 1.6,
            // -8.5)" gives (0, 1.6, -8.5).
            var v = l.Substring(name.Length + 6).TrimEnd(')').Split(", ").Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }).ToArray();

        public void Dispose()
        {
            // Kills the whole process tree; a process that has already exited throws
            // InvalidOperationException, which is ignored.
            try { process.Kill(true); } catch (InvalidOperationException) { }
            process.WaitForExit();
            process.Dispose();
            File.Delete(prefs);
        }
    }

    // Ports of this machine that nothing listens on, so that each test's pair meets only itself.
    static int FreePort(SocketType type, ProtocolType protocol)
    {
        // Binding to port 0 lets the system choose a port; the socket is closed on return, freeing
        // it for the game.
        using var socket = new Socket(AddressFamily.InterNetwork, type, protocol);
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)socket.LocalEndPoint).Port;
    }

    // The ports of this test's pair: the host (this process) listens on them, the partner is given them.
    static void FreshPorts()
    {
        Example.Scenes.NetworkPort = FreePort(SocketType.Stream, ProtocolType.Tcp);
        // The TCP and UDP ports are chosen separately, so they need not be equal.
        Example.Scenes.BroadcastPort = FreePort(SocketType.Dgram, ProtocolType.Udp);
    }

    // Runs frames at the pace of the clock, as the partner does, until the condition holds; true when it held.
    static bool Play(float seconds, Func<bool> until = null)
    {
        var clock = Stopwatch.StartNew();
        // One frame per Frame of the given time, e.g. Play(Frame) runs one; the condition is
        // checked before each step and once more at the end.
        for (int frame = 1; frame * Frame <= seconds; frame++)
        {
            if (until != null && until()) return true;
            Engine.Step(Frame);
            // Sleeps until this frame's place on the clock; when behind, it runs the next frame
            // without sleeping.
            int wait = (int)(frame * Frame * 1000f - clock.ElapsedMilliseconds);
            if (wait > 0) Thread.Sleep(wait);
        }
        // Without a condition it returns false, so Play is also used only to let time pass.
        return until != null && until();
    }

    static Transform Left => GameObject.Find("LeftHandAnchor").transform;
    static Transform Right => GameObject.Find("RightHandAnchor").transform;
    static Vector3 Head => OVRHandData.centerEye.position;
    static GameObject Find(string name) => GameObject.Find(name);

    // Whether the VR button of the named panel is there to be pressed.
    static bool Shown(string panel) => Find(panel) && Find(panel).GetComponent<GameButtonUI>().Button.activeInHierarchy;

    static void Rest(Transform hand)
    {
        hand.localPosition = new Vector3(hand == Left ? -0.25f : 0.25f, 1.2f, 0.3f);
        hand.localRotation = Quaternion.identity;
    }

    // Pushes the panel's VR button in with the right index finger, then takes the hand back.
    static void Push(string panel)
    {
        // Waits up to 15 s for the button to appear.
        Assert.True(Play(15f, () => Shown(panel)), panel + " is not shown");
        var button = Find(panel).GetComponent<GameButtonUI>().Button.GetComponent<VRButton>();
        // The fingertip is placed 3 cm into the button, against its up direction.
        Right.position = button.transform.position - button.transform.up * 0.03f;
        Assert.True(Play(0.5f, () => button.IsPressed), panel + " was not pressed");
        Rest(Right);
        // A short pause after resting lets the button come back out before the next push.
        Play(0.1f);
    }

    // Host (or join), then ready on both (the partner presses Ready at a set time), until the match is on.
    static void StartMatch(string lobbyButton = "HostButton")
    {
        Push(lobbyButton);
        Push("ReadyButton");
        // The "Hover" object is gone once the match has started.
        Assert.True(Play(20f, () => !Find("Hover")), "the match did not start");
        Play(1f); // the orbs rise onto the pedestals
    }

    // The element orbs on this player's side: blue for the host, red for the one who joined.
    static GameObject[] OwnOrbs() => UnityEngine.Object.FindObjectsOfType<BallMerge>().Select(m => m.gameObject)
        .Where(o => o.GetComponent<BallBehaviour>().IsBlueOrb == Head.z < 0f).OrderBy(o => o.transform.position.x).ToArray();

    // Points the hand at the orb, palm down and away from the face, and takes it with the index trigger.
    static void Take(Transform hand, RawButton trigger, GameObject orb)
    {
        var aim = (orb.transform.position - Head).normalized;
        hand.position = Head + aim * 0.5f;
        // The same aim as in the menu: 0.5 m from the head toward the orb, mirrored 30° yaw.
        hand.rotation = Quaternion.LookRotation(aim) * Quaternion.Euler(0f, hand == Left ? -30f : 30f, 0f);
        Play(0.1f);
        SetButton(trigger, true);
        // The trigger is held for exactly one frame.
        Play(Frame);
        SetButton(trigger, false);
        Play(0.6f);
    }

    // Takes two orbs that make a spell that does damage, brings them together until they merge, and throws the left
    // hand's spell at the other side's core with a swing; returns the spell's name.
    static string ThrowSpell()
    {
        var orbs = OwnOrbs();
        Assert.Equal(5, orbs.Length);
        var fire = orbs.Where(o => o.name == "Fire(Clone)").ToArray();
        var lightning = orbs.Where(o => o.name == "Lightning(Clone)").ToArray();
        // Two Fire orbs if there are two; one Fire and the first other orb by x if there is one;
        // otherwise the first two Lightning orbs.
        var pair = fire.Length >= 2 ? fire.Take(2) : fire.Length == 1 ? fire.Concat(orbs.Except(fire).Take(1)) : lightning.Take(2);
        var (first, second) = (pair.First(), pair.Last());
        Take(Right, RawButton.RIndexTrigger, first);
        Take(Left, RawButton.LIndexTrigger, second);
        // Both hands at one point, 0.4 below and 0.3 ahead of the head in its own frame, so the
        // two orbs touch.
        Left.position = Right.position = Head + OVRHandData.centerEye.rotation * new Vector3(0f, -0.4f, 0.3f);
        Left.rotation = Right.rotation = Quaternion.identity;
        Assert.True(Play(3f, () => Left.GetComponent<L_HandMovementV2>().HoldingSpell), "the orbs did not merge");
        // The merged spell is the first element the left hand holds.
        var spell = (GameObject)Left.GetComponent<L_HandMovementV2>().GetHeldElements()[0];
        Rest(Left);
        Rest(Right);
        Play(0.2f);
        // Two frames of swing, at 4 and then 6, mostly forward and slightly up, then the hand
        // stops.
        foreach (var speed in new[] { 4f, 6f })
        {
            SetController(Controller.LTouch, velocity: new Vector3(0f, 0.05f, 1f).normalized * speed);
            Play(Frame);
        }
        SetController(Controller.LTouch, velocity: Vector3.zero);
        Assert.True(spell.GetComponent<BallBehaviour>().IsShot(), "the spell was not thrown");
        return spell.name;
    }

    /// <summary>
    /// The spells the partner is asked to show, each as "(Clone)".
    /// </summary>
    static readonly string[] Spells = { "Fireball", "Frostbite", "Explosiveball", "Plasmaball", "Sparkflash", "Overload" };

    [Fact]
    public void HostAndJoinFindEachOtherAndBothShowTheOpponent()
    {
        FreshPorts();
        using var partner = new Partner(15f, "--press", "JoinButton@0.5", "--show", "OpponentHead");
        Load("Network 2");
        Push("HostButton");
        // Hosting shows the waiting text within 6 s.
        Assert.True(Play(6f, () => Find("StartText") && Find("StartText").GetComponent<TextMesh>().text == "Waiting for player..."));
        var head = Find("NetworkManager").GetComponent<MyNetworkManager>().ctrCube.transform;
        // The partner's head shows on the cube at (0, 1.6, 8.5), across from the host.
        Assert.True(Play(10f, () => head.gameObject.activeSelf && (head.position - new Vector3(0f, 1.6f, 8.5f)).magnitude < 0.01f), partner.Output);
        Assert.True(Play(3f, () => Shown("ReadyButton") && Shown("DisconnectButton")));
        // Once the two are joined, the Host, Join and MainMenu buttons and the waiting text are
        // all gone.
        Assert.False(Find("HostButton") || Find("JoinButton") || Find("MainMenuButton") || Find("StartText"));
        // The partner shows the host's head mirrored at z -8.5.
        Assert.True(Play(1f, () => partner.Said("OpponentHead: at (0.0, 1.6, -8.5)")), partner.Output);
    }

    [Fact]
    public void ReadyOnBothStartsTheMatchOnBothWithTheSameRandomSeed()
    {
        FreshPorts();
        using var partner = new Partner(25f, "--press", "JoinButton@0.5", "--press", "ReadyButton@9",
            "--show", "Fire(Clone)", "--show", "Ice(Clone)", "--show", "Lightning(Clone)");
        Load("Network 2");
        Push("HostButton");
        Push("ReadyButton");
        var ready = Find("ReadyButton");
        // The Ready button's label, its fifth child's first child, changes to "Unready" once
        // pressed.
        Assert.Equal("Unready", ready.transform.GetChild(4).GetChild(0).GetComponent<TextMesh>().text);
        // The countdown begins only once the partner presses Ready at 9 s.
        Assert.True(Play(15f, () => Find("StartText")?.GetComponent<TextMesh>().text == "Starting in 3..."), partner.Output);
        Assert.True(Play(5f, () => !Find("Hover")));
        var head = Find("OpponentHead").transform;
        // Once the partner's match starts, its head sits at (0, 3.6, 8.47).
        Assert.True(Play(2f, () => (head.position - new Vector3(0f, 3.6f, 8.47f)).magnitude < 0.01f), "the partner's match did not start");
        Assert.True(Find("BlueWallHealth") && Find("RedWallHealth") && Find("HealthDisplay"));

        // Both sides' pedestals took their orbs from the same seed: each element is first met at the same place.
        Play(1f);
        var orbs = OwnOrbs();
        Assert.Equal(5, orbs.Length);
        foreach (var element in orbs.Select(o => o.name).Distinct())
        {
            // The first orb of each element, by x, on this side.
            var mine = orbs.First(o => o.name == element).transform.position;
            var theirs = partner.Places(element);
            Assert.True(theirs.Length > 0, partner.Output);
            Assert.Equal(mine.x, theirs.Last().x, 1);
            // The partner's latest printed place for the same element must match in x to one
            // decimal and lie at z 6.5.
            Assert.Equal(6.5f, theirs.Last().z, 1);
        }
    }

    [Fact]
    public void ASpellThrownOnOneSideAppearsAndMovesOnTheOther()
    {
        FreshPorts();
        var shows = Spells.SelectMany(s => new[] { "--show", s + "(Clone)" });
        using var partner = new Partner(30f, new[] { "--press", "JoinButton@0.5", "--press", "ReadyButton@9" }.Concat(shows).ToArray());
        Load("Network 2");
        UnityEngine.Random.InitState(7); // the same seed for the match, so the same orbs, each run
        StartMatch();
        var spell = ThrowSpell();
        Assert.True(Play(3f, () => partner.Places(spell).Any(p => p.z > 0f)), partner.Output);
        // Points before z -7 are skipped; the rest form the flight, which must have at least 3
        // points.
        var flight = partner.Places(spell).SkipWhile(p => p.z < -7f).ToArray();
        Assert.True(flight.Length >= 3, partner.Output);
        // Up to where the flight crosses z 0, each point is further along z than the one before.
        for (int i = 1; i < flight.Length && flight[i].z <= 0f; i++) Assert.True(flight[i].z > flight[i - 1].z, partner.Output);
    }

    [Fact]
    public void TheOneWhoJoinedMergesAndThrowsOnTheRedSide()
    {
        FreshPorts();
        var shows = Spells.SelectMany(s => new[] { "--show", s + "(Clone)" });
        // The roles are swapped: the partner hosts at 0.5 s and readies at 12 s, and this side
        // joins.
        using var partner = new Partner(35f, new[] { "--press", "HostButton@0.5", "--press", "ReadyButton@12" }.Concat(shows).ToArray());
        Load("Network 2");
        StartMatch("JoinButton");
        var spell = ThrowSpell();
        // From the red side the spell flies toward negative z.
        Assert.True(Play(3f, () => partner.Places(spell).Any(p => p.z < 0f)), partner.Output);
    }

    [Fact]
    public void ASpellThrownAsItAppearsSendsItsFlightOnlyOnceThePartnerHasIt()
    {
        FreshPorts();
        using var partner = new Partner(25f, "--press", "JoinButton@0.5", "--press", "ReadyButton@9", "--show", "BigOverload(Clone)");
        Load("Network 2");
        StartMatch();
        // As two Overloads that meet make a big one: thrown in the frame it appears, before the partner confirms its spawn.
        var big = Find("NetworkManager").GetComponent<MyNetworkManager>().networkSpawnables.First(s => s.name == "BigOverload");
        var spell = UnityEngine.Object.Instantiate(big, Head + new Vector3(0f, -0.4f, 1f), Quaternion.identity);
        spell.GetComponent<BallBehaviour>().Throw(new Vector3(0f, 0.05f, 1f), LayerMask.NameToLayer("Blue Orbs"), true, false);
        // Logged collects the log of one second of play; no line may carry an exception.
        Assert.DoesNotContain("Exception", Logged(() => Play(1f)));
        // At least two printed places show that the partner received the spell and its flight.
        Assert.True(partner.Places("BigOverload(Clone)").Length >= 2, partner.Output);
    }

    [Fact]
    public void DamageOnOneSideShowsOnTheOther()
    {
        FreshPorts();
        using var partner = new Partner(30f, "--press", "JoinButton@0.5", "--press", "ReadyButton@9",
            "--show", "RedWallHealth/Markings/PointNumber", "--show", "HealthDisplay/DisplayFront/Health");
        Load("Network 2");
        UnityEngine.Random.InitState(7); // the same seed for the match, so the same orbs, each run
        StartMatch();
        ThrowSpell();
        var red = Find("RedWallHealth/Markings/PointNumber").GetComponent<TextMesh>();
        // The red core's number changes from 100 when the spell hits.
        Assert.True(Play(3f, () => red.text != "100"), "the spell did not hit the red core");
        Assert.True(Play(1f, () => partner.Said("RedWallHealth/Markings/PointNumber: " + red.text)), partner.Output);
        // The partner shows the same number, and the display shows it as a percent.
        Assert.True(partner.Said("HealthDisplay/DisplayFront/Health: " + red.text + "%"), partner.Output);
        Assert.Equal("100", Find("BlueWallHealth/Markings/PointNumber").GetComponent<TextMesh>().text);
    }

    [Fact]
    public void AMatchPlayedToItsEndShowsEachSideItsOwnResult()
    {
        FreshPorts();
        using var partner = new Partner(30f, "--press", "JoinButton@0.5", "--press", "ReadyButton@9",
            "--show", "WinScoreScreen(Clone)", "--show", "LoseScoreScreen(Clone)");
        Load("Network 2");
        StartMatch();
        UnityEngine.Object.FindObjectOfType<ArenaLogic>().RedTakeDamage(100f); // the red core falls, as by the last hit
        Assert.True(Play(8f, () => Find("WinScoreScreen(Clone)")), "the host, blue, did not win");
        Assert.False(Find("LoseScoreScreen(Clone)"));
        // One win out of one match is saved on the winning side.
        Assert.Equal((1, 1), (PlayerPrefs.GetInt("Stats4-W"), PlayerPrefs.GetInt("Stats4-T")));
        Assert.True(Play(2f, () => partner.Lines.Any(l => l.StartsWith("LoseScoreScreen(Clone): at"))), partner.Output);
        // The partner shows only the lose screen.
        Assert.DoesNotContain(partner.Lines, l => l.StartsWith("WinScoreScreen(Clone): at"));
    }

    [Fact]
    public void PauseAndResumeOnBoth()
    {
        FreshPorts();
        using var partner = new Partner(30f, "--press", "JoinButton@0.5", "--press", "ReadyButton@9",
            "--show", "PauseText", "--show", "PausePanel");
        Load("Network 2");
        StartMatch();
        Push("PauseButton");
        var text = Find("PauseText").GetComponent<TextMesh>();
        Assert.Equal("Pausing in 3...", text.text);
        // The timescale reaches 0 after the three-step countdown, within 4 s.
        Assert.True(Play(4f, () => Time.timeScale == 0f));
        Assert.True(Find("PausePanel") && !Find("PauseText"));
        Push("ResumeButton");
        Assert.Equal("Resuming in 3...", text.text);
        Assert.True(Play(4f, () => Time.timeScale == 1f));
        Assert.False(Find("PausePanel") || Find("PauseText"));
        Assert.True(Play(1f, () => partner.Said("PausePanel: gone")), partner.Output);
        // Splitting at " (" drops the coordinates, so "PausePanel: at (...)" is compared as
        // "PausePanel: at".
        var shown = partner.Lines.Where(l => l.StartsWith("Pause")).Select(l => l.Split(" (")[0]);
        // The partner's countdown lines must come in this exact order, each step of both
        // countdowns included.
        Assert.Equal(new[] { "PauseText: Pausing in 3...", "PauseText: Pausing in 2...", "PauseText: Pausing in 1...", "PauseText: gone",
            "PausePanel: at", "PauseText: Resuming in 3...", "PauseText: Resuming in 2...", "PauseText: Resuming in 1...",
            "PauseText: gone", "PausePanel: gone" }, shown);
    }

    [Fact]
    public void OnePlayerLeavingMakesTheOtherTheWinner()
    {
        FreshPorts();
        using var partner = new Partner(30f, "--press", "JoinButton@0.5", "--press", "ReadyButton@9",
            "--press", "PauseButton@15.5", "--press", "ExitButton@19.5");
        Load("Network 2");
        StartMatch();
        Assert.True(Play(16f, () => GameObject.Find("WinScoreScreen(Clone)")), partner.Output);
        // The partner returns to MainMenu, and this side is unpaused with the win saved.
        Assert.True(partner.Said("Scene: MainMenu"), partner.Output);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1, PlayerPrefs.GetInt("Stats4-W"));
        Assert.Equal(1, PlayerPrefs.GetInt("Stats4-T"));
        Assert.False(GameObject.Find("LoseScoreScreen(Clone)"));
    }

    [Fact]
    public void DisconnectInTheLobbyTakesBothBackToAFreshLobby()
    {
        FreshPorts();
        using var partner = new Partner(20f, "--press", "JoinButton@0.5", "--show", "JoinButton/Button");
        Load("Network 2");
        var first = Find("NetworkManager").GetComponent<MyNetworkManager>();
        Push("HostButton");
        Push("DisconnectButton");
        // The old network manager compares false once destroyed, which shows the lobby was
        // reloaded.
        Assert.True(Play(3f, () => !first), "the lobby was not reloaded");
        Play(0.1f);
        Assert.True(Shown("HostButton") && Shown("JoinButton") && !Find("OpponentHead"));
        // The partner prints its JoinButton twice: once at its start and once after its own lobby
        // reloaded.
        Assert.True(Play(3f, () => partner.Lines.Count(l => l.StartsWith("JoinButton/Button: at")) == 2), partner.Output);
    }

    [Fact]
    public void MainMenuLeavesTheLobby()
    {
        // No partner is needed, so no ports are chosen.
        Load("Network 2");
        Push("MainMenuButton");
        Assert.True(Play(2f, () => Engine.ActiveScene == "MainMenu"));
    }

    [Fact]
    public void StopWhileHostingReturnsToTheLobbyButtons()
    {
        FreshPorts();
        // The partner joins at 10 s, after this side has stopped and hosted again.
        using var partner = new Partner(25f, "--press", "JoinButton@10", "--show", "OpponentHead");
        Load("Network 2");
        Push("HostButton");
        Assert.True(Play(4f, () => Shown("StopButton")));
        Assert.Equal("Waiting for player...", Find("StartText").GetComponent<TextMesh>().text);
        Push("StopButton");
        // Stopping removes the waiting text at once.
        Assert.False(Find("StartText"));
        Assert.True(Play(5f, () => Shown("HostButton") && Shown("JoinButton") && Shown("MainMenuButton")));
        Assert.False(Find("StopButton"));

        // The lobby works as before: hosting again, the partner who joins later finds this host.
        Push("HostButton");
        Assert.True(Play(12f, () => partner.Said("OpponentHead: at (0.0, 1.6, -8.5)")), partner.Output);
    }
}
