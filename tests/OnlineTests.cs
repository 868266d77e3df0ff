/*
 * Runs a game server and start-program players through Proc and checks what the players print; the
 * assembly attribute below makes the tests run one at a time. Show and ShowUntil read a player's
 * show output, polling until a text appears. Join brings a named player into the room and waits
 * for the player count. EndSet ends a vote set on every player. The last test also joins the room
 * from the test process itself and sends pictures to the players directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The online jobs: a game server and start-program players, as the README starts them.</summary>
public class OnlineTests
{
    /// <summary>The output of one `show`, complete.</summary>
    static string Show(Proc p)
    {
        // The get is sent after show, so once its answer arrives past offset from, the text in
        // between holds the whole show.
        int from = p.Output.Length;
        p.Send("show", "get Application.loadedLevelName");
        return p.WaitFor("Application.loadedLevelName = ", from);
    }

    /// <summary>Shows again until the text is there.</summary>
    static string ShowUntil(Proc p, string text, double seconds = 40)
    {
        // Polls every half second until the text appears or the time runs out. The final
        // Assert.Contains then fails with the last show in its message.
        DateTime end = DateTime.Now.AddSeconds(seconds);
        string shown = Show(p);
        while (!shown.Contains(text) && DateTime.Now < end)
        {
            Thread.Sleep(500);
            shown = Show(p);
        }
        Assert.Contains(text, shown);
        return shown;
    }

    /// <summary>Ends the vote's set on every player, the master (the first) last.</summary>
    static void EndSet(Proc[] players)
    {
        // Show waits for each player to handle its command before the next player is sent one. The
        // first player is sent its command last and is not waited on.
        foreach (Proc p in players.Skip(1))
        {
            p.Send("LevelManager.SetTV 0");
            Show(p);
        }
        players[0].Send("LevelManager.SetTV 0");
    }

    static Proc Join(int port, string name, int count, params string[] before)
    {
        // Each player gets its own new data folder, so nothing one saves is seen by another. The
        // before commands run in the menu ahead of BTPlay, and Join returns only once the room
        // reports count of 12.
        Proc p = Proc.Player(Proc.NewFolder(), port);
        p.Send("GameManager.OnNickEditEnd " + name, "GameManager.BTControllClose");
        p.Send(before);
        p.Send("GameManager.BTPlay");
        ShowUntil(p, "Players: " + count + "/12");
        return p;
    }

    [Fact]
    public void PlayersMeetChatLeaveAndPlayAgain()
    {
        int port;
        using (Proc server = Proc.Server(out port))
        using (Proc ann = Join(port, "Ann", 1))
        using (Proc bob = Join(port, "Bob", 2, "ZPlayerPrefs.SetInt diamond 5", "GameManager.BTShop", "GameManager.NextSkin", "GameManager.BuySkin"))
        {
            // Bob bought a skin with exactly 5 diamonds before playing, so Ann must list him with
            // skin1 and herself with skin0.
            string shown = ShowUntil(ann, "player Bob skin1");
            Assert.Contains("player Ann (own) skin0", shown);
            Assert.Contains("(sound) fxDoor", ann.Output);
            Assert.Contains("Theme: ", shown);
            Assert.Contains("tInfoStart: ", shown);

            // The 60-character message is expected to reach Ann cut to 50 x characters, and the
            // "\n" proves nothing follows them. Bob sees his own message in green.
            bob.Send("Chat.BTSend hello there", "Chat.BTSendEndEdit " + new string('x', 60));
            ShowUntil(ann, "Message: [Bob] " + new string('x', 50) + "\n");
            Assert.Contains("Message: [Bob] hello there (green)", ShowUntil(bob, "(green)"));
            // Return opens typing for Ann, and PCChat sends the typed line.
            ann.Send("key Return");
            Assert.Contains("(typing)", Show(ann));
            ann.Send("Chat.PCChat typed line");
            ShowUntil(bob, "Message: [Ann] typed line");
            // After 13.5 seconds with no new message, Bob's show is expected to have no message
            // left.
            Thread.Sleep(13500);
            Assert.DoesNotContain("Message", Show(bob));

            // Bob leaves for AfterGame, so Ann drops to 1 of 12 and no longer lists him; then Bob
            // joins again.
            bob.Send("GameManager.BTEsc");
            ShowUntil(bob, "level: AfterGame");
            shown = ShowUntil(ann, "Players: 1/12");
            Assert.DoesNotContain("player Bob", shown);

            bob.Send("GameManager.BTPlay");
            ShowUntil(bob, "Players: 2/12");
            ShowUntil(ann, "player Bob");

            // Ann leaves through the esc panel, and Bob, now alone, is expected to show
            // ServerBTPanel. When Ann comes back, she does not show it.
            ann.Send("GameManager.BTOpenEscPanel", "key Return");
            ShowUntil(ann, "level: AfterGame");
            shown = ShowUntil(bob, "Players: 1/12");
            Assert.Contains("ServerBTPanel", shown);
            ann.Send("GameManager.BTPlay");
            Assert.DoesNotContain("ServerBTPanel", ShowUntil(ann, "Players: 2/12"));

            // Stopping the server is expected to send Bob back to AfterGame.
            server.Dispose();
            ShowUntil(bob, "level: AfterGame");
        }
    }

    [Fact]
    public void FivePlayersPlayARoundVoteAndSaveTheWinningPicture()
    {
        int port;
        using (Proc server = Proc.Server(out port))
        using (Proc p1 = Join(port, "P1", 1))
        using (Proc p2 = Join(port, "P2", 2))
        using (Proc p3 = Join(port, "P3", 3))
        {
            // The start hint is shown with three players. P4 and P5 join after P1 presses T, and
            // P4 must not see the hint.
            Assert.Contains("tInfoStart: ", Show(p1));
            p1.Send("key T");
            using (Proc p4 = Join(port, "P4", 4))
            using (Proc p5 = Join(port, "P5", 5))
            {
                Proc[] all = { p1, p2, p3, p4, p5 };
                // The theme is read from P1 once "Next round in" appears, and the same word must
                // reach every player.
                string theme = Regex.Match(ShowUntil(p1, "Next round in"), @"Theme: (\S+) \(green\)").Groups[1].Value;
                Assert.All(all, p => ShowUntil(p, "Theme: " + theme));
                Assert.DoesNotContain("tInfoStart: ", Show(p4));

                // A countdown of 0 starts the round, and every player must list P5 on the fifth
                // plane.
                p1.Send("LevelManager.StartCountdown 0");
                foreach (Proc p in all)
                    ShowUntil(p, "TextPlanes4: P5");
                Assert.Contains("(sound) fxStart", p4.Output);
                // All five players press, hold for 1.2 seconds and release before P2 draws.
                foreach (Proc p in all)
                    p.Send("press");
                Thread.Sleep(1200);
                foreach (Proc p in all)
                    p.Send("release");
                int from = p2.Output.Length;
                // P2 draws with tool 5. The canvas count must differ from the 4 pixels of a single
                // dot, and P1 must see the same count on Plane1.
                p2.Send("key Alpha5", "wait 1.2", "look 3 3", "press", "wait 1", "look 8 8", "wait 0.3", "release", "get Draw.textureNew");
                string p2canvas = Regex.Match(p2.WaitFor("Draw.textureNew = ", from), @"Draw.textureNew = (48x48 non-white \d+)").Groups[1].Value;
                Assert.NotEqual("48x48 non-white 4", p2canvas);
                ShowUntil(p1, "canvas Plane1: " + p2canvas);

                // SetTR 0 moves on to voting. P1's click before turning must leave canVote True
                // with no coin sound.
                p1.Send("LevelManager.SetTR 0");
                ShowUntil(p3, "LobbyPlanesText3: P4");
                from = p1.Output.Length;
                p1.Send("press", "wait 1", "release", "get Draw.canVote");
                Assert.DoesNotContain("fxCoin", p1.WaitFor("Draw.canVote = True", from));
                // Each player turns by its own fixed amount and clicks. The loop then waits up to
                // 10 seconds for five coin sounds on P1.
                p1.Send("look 37 0");
                p2.Send("look 37 0");
                p3.Send("look -37 0");
                p4.Send("look -56.31 0");
                p5.Send("look 20.56 0");
                foreach (Proc p in all)
                    p.Send("press", "wait 1", "release");
                for (int i = 0; i < 100 && Regex.Matches(p1.Output, "fxCoin").Count < 5; i++)
                    Thread.Sleep(100);
                // P2 is expected to hold 4 points after this set.
                Assert.Matches(@"player P2 skin0 at .* points 4\n", Show(p1));
                EndSet(all);
                // The next set puts P5 on the first lobby plane and P2 on the second. P1 votes
                // again, and the loop waits for a sixth coin sound.
                Assert.Contains("LobbyPlanesText1: P2", ShowUntil(p1, "LobbyPlanesText0: P5"));
                p1.Send("press", "wait 1", "release");
                for (int i = 0; i < 100 && Regex.Matches(p1.Output, "fxCoin").Count < 6; i++)
                    Thread.Sleep(100);
                EndSet(all);
                // After the last set P2 wins with +5 and 1 diamond. P2 hears the winner sound and
                // P1 the end sound.
                string won = ShowUntil(p2, "WinnerText: P2");
                Assert.Contains("scoreFinal: +5", won);
                Assert.Contains("DiamondsText: 1", won);
                Assert.Contains("(sound) fxWinner", p2.Output);
                Assert.Contains("(sound) fxEnd", p1.Output);

                // Within 20 seconds a new round is announced and P2's final score is gone. P2's
                // gallery must then show the theme, score 5, five coin images and P2's canvas.
                ShowUntil(p1, "Next round in", 20);
                Assert.DoesNotContain("scoreFinal", Show(p2));
                p2.Send("GameManager.BTEsc", "GameManager.BTGallery");
                string gallery = ShowUntil(p2, "level: AfterGame");
                Assert.Contains("ThemeGallery: " + theme, gallery);
                Assert.Contains("ScoreInGallery: 5", gallery);
                Assert.Contains("images: CoinsGallery0, CoinsGallery1, CoinsGallery2, CoinsGallery3, CoinsGallery4\n", gallery);
                Assert.Contains("canvas GalleryPlane: " + p2canvas, gallery);
            }
        }
    }

    [Fact]
    public void ToolButtonsAndKeysDrawOnTheNetworkCanvas()
    {
        int port;
        using (Proc server = Proc.Server(out port))
        using (Proc ann = Join(port, "Ann", 1))
        {
            // A large SetTR value and SetState 3 put Ann, alone, straight into drawing.
            ann.Send("LevelManager.SetTR 100000", "LevelManager.SetState 3");
            ShowUntil(ann, "TextPlanes0: Ann");
            ann.Send("GameManager.Icolor");
            Assert.Contains("ColorPanel", Show(ann));
            // The red fill covers all 2304 pixels; key C opens ClearPanel and Return clears the
            // canvas to 0. Tool 6 draws more than 10 pixels, and ResetImage after the line leaves
            // 0 with Type still Line. Escape opens the options, and the test then waits for
            // GamePanel.
            ann.Send("GameManager.SelectColor 1,0,0", "GameManager.Ifill", "wait 1.2", "press", "wait 1", "release",
                "get Draw.textureNew", "key C", "show", "key Return", "get Draw.textureNew", "key Alpha6", "wait 1.2", "press", "wait 0.5", "look 10 10", "wait 0.2", "release",
                "get Draw.textureNew", "GameManager.Iline", "wait 1.2", "press", "wait 0.5", "look -10 -15", "wait 0.2", "release",
                "Draw.ResetImage", "get Draw.textureNew", "get Draw.Type", "key Escape", "show", "key Tab");
            string output = ShowUntil(ann, "panels: GamePanel");
            string[] sizes = Regex.Matches(output, @"textureNew = 48x48 non-white (\d+)").Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(new[] { "2304", "0" }, sizes.Take(2));
            Assert.True(int.Parse(sizes[2]) > 10, output);
            Assert.Equal("0", sizes[3]);
            Assert.Contains("Draw.Type = Line", output);
            Assert.Matches("panels: .*ClearPanel", output);
            Assert.Contains("panels: OptionsPanel", output);

            int from = ann.Output.Length;
            // Twenty-five resets and 30 presses of Z must give 20 undo or redo sounds in all
            // before the reply to get Draw.Tool_Size. That is more than the tutorial's 12.
            ann.Send(Enumerable.Repeat("Draw.ResetImage", 25).Concat(Enumerable.Repeat("key Z", 30)).Concat(new[] { "key X", "get Draw.Tool_Size" }).ToArray());
            Assert.Equal(20, Regex.Matches(ann.WaitFor("Draw.Tool_Size", from), "fxUndoRedo").Count);
        }
    }

    [Fact]
    public void BadPicturesFromTheNetworkAreIgnored()
    {
        int port;
        using (Proc server = Proc.Server(out port))
        using (Proc ann = Join(port, "Ann", 1))
        {
            // The test process joins the server's room itself. The loop runs up to 200 frames of
            // 0.04 s and asks for a random room whenever it is connected, not already joining and
            // not in a room.
            Environment.SetEnvironmentVariable("PHOTON_SERVER", "localhost:" + port);
            PhotonNetwork.ConnectUsingSettings("1.0");
            for (int i = 0; i < 200 && PhotonNetwork.room == null; i++)
            {
                Engine.Frame(0.04f);
                Thread.Sleep(20);
                if (PhotonNetwork.connected && PhotonNetwork.connectionStateDetailed != ClientState.Joining && PhotonNetwork.room == null)
                    PhotonNetwork.JoinRandomRoom();
            }
            // The room must hold two players: Ann and the test process.
            Assert.Equal(2, PhotonNetwork.playerList.Length);
            GameObject fake = new GameObject("fake");
            PhotonView view = fake.AddComponent<PhotonView>();
            view.viewID = 1001;
            // A fake view sends the others a short run of bytes and a 64x64 PNG. Ann's 48x48
            // canvas must still have no non-white pixels afterwards.
            view.RPC("syncPics", PhotonTargets.Others, 0, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25 });
            view.RPC("syncPics", PhotonTargets.Others, 0, new Texture2D(64, 64).EncodeToPNG());
            // One more frame and half a second pass before disconnecting.
            Engine.Frame(0.04f);
            Thread.Sleep(500);
            PhotonNetwork.Disconnect();
            UnityEngine.Object.Destroy(fake);
            int from = ann.Output.Length;
            ann.Send("get Draw.textureNew");
            Assert.Contains("Draw.textureNew = 48x48 non-white 0", ann.WaitFor("Draw.textureNew", from));
        }
    }
}
