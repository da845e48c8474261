using System;
using System.Linq;
using Xunit;

namespace Lacrosse.Tests
{
    public class NetworkTests
    {
        // Feeds one empty line to each run in turn until the first run's screen holds the text.
        private static void WaitBoth(GameRun run, GameRun other, string text, int maxSteps = 2000)
        {
            for (int i = 0; i < maxSteps; i++)
            {
                if (run.Screen.Contains(text))
                {
                    return;
                }
                run.Send("");
                other.Send("");
            }
            throw new Exception("\"" + text + "\" not shown; last screen:\n" + run.Screen);
        }

        // Presses each button on the first run while the other is fed empty lines.
        private static void PressBoth(GameRun run, GameRun other, params string[] lines)
        {
            foreach (string line in lines)
            {
                run.Send(line);
                other.Send("");
                run.Send("");
                other.Send("");
            }
        }

        // From the pre-game kit screen through the controls screen into the match.
        private static void ToMatch(GameRun run, GameRun other)
        {
            WaitBoth(run, other, "Helmet 1");
            PressBoth(run, other, "A");
            WaitBoth(run, other, "Ball");
            PressBoth(run, other, "A");
        }

        private static int Gamers(GameRun run)
        {
            return run.Get(() => Game.GameMan.GameNet.NetSession == null ? 0 : Game.GameMan.GameNet.NetSession.AllGamers.Count);
        }

        // Both runs go to Network Game > System Link; the host starts a server and the client
        // joins it from the server list. Returns when both lobbies show both gamertags.
        // shortQuarters: the host first sets Options > Quarter Length to its shortest (60).
        private static void MeetInTheLobby(GameRun host, GameRun client, string name, bool shortQuarters = false)
        {
            foreach (GameRun run in new[] { host, client })
            {
                GameRun other = run == host ? client : host;
                WaitBoth(run, other, "start");
                PressBoth(run, other, "Start");
                WaitBoth(run, other, "network game");
                if (shortQuarters && run == host)
                {
                    PressBoth(run, other, "DPadDown", "DPadDown", "DPadDown", "DPadDown", "A");
                    WaitBoth(run, other, "OPTIONS MENU");
                    PressBoth(run, other, "DPadDown", "DPadDown", "DPadLeft", "B");
                    WaitBoth(run, other, "network game");
                }
                PressBoth(run, other, "DPadDown", "A");
                WaitBoth(run, other, "system link (lan) game");
                PressBoth(run, other, "A");
                WaitBoth(run, other, "start a server");
            }
            PressBoth(host, client, "A");
            WaitBoth(host, client, "Proceed\\Join");
            PressBoth(client, host, "DPadDown", "A");
            WaitBoth(client, host, name + " 1/4");
            PressBoth(client, host, "A");
            WaitBoth(client, host, name + " (2)");
            WaitBoth(host, client, name + " (2)");
            Assert.Equal(2, Gamers(host));
            Assert.Equal(2, Gamers(client));
        }

        [Fact]
        public void SystemLinkHostAndClientPlayTheSameMatch()
        {
            Environment.SetEnvironmentVariable("LACROSSE_NET_PORT", "31400");
            string name = Environment.UserName;
            using (GameRun host = GameRun.Start(true))
            using (GameRun client = GameRun.Start(true))
            {
                MeetInTheLobby(host, client, name, true);
                PressBoth(host, client, "DPadLeft");
                PressBoth(client, host, "DPadRight");
                PressBoth(host, client, "A");
                PressBoth(client, host, "A");
                WaitBoth(host, client, "Game Starting in");
                // Each side counts down on its own; the first to start clears its ready flag, which
                // can stop the other's count until the first is in the match and ready again.
                for (int i = 0; i < 400 && !host.Screen.Contains("Helmet 1") && !client.Screen.Contains("Helmet 1"); i++)
                {
                    host.Send("");
                    client.Send("");
                }
                GameRun first = host.Screen.Contains("Helmet 1") ? host : client;
                GameRun second = first == host ? client : host;
                ToMatch(first, second);
                ToMatch(second, first);
                WaitBoth(host, client, " 1ST");
                WaitBoth(client, host, " 1ST");
                for (int i = 0; i < 60; i++)
                {
                    host.Send("");
                    client.Send("");
                }
                Func<string> match = () => Game.GameMan.GameActive + " " + Game.GameMan.HomeTeam.TeamDefinition.TeamName + " v " + Game.GameMan.AwayTeam.TeamDefinition.TeamName + " " + Game.GameMan.HomeTeam.TeamScore + "-" + Game.GameMan.AwayTeam.TeamScore;
                Assert.StartsWith("True ", host.Get(match));
                Assert.Equal(host.Get(match), client.Get(match));
                Func<float[]> ball = () => new[] { Game.GameMan.MatchBall.mPos.X, Game.GameMan.MatchBall.mPos.Y };
                float[] hb = host.Get(ball), cb = client.Get(ball);
                Assert.InRange(cb[0], hb[0] - 1, hb[0] + 1);
                Assert.InRange(cb[1], hb[1] - 1, hb[1] + 1);
                Assert.Contains(" 1ST", host.Screen);
                Assert.Contains(" 1ST", client.Screen);
                Assert.Equal(60f, client.Get(() => Game.GameMan.mQuarterLength));

                // Each pad runs its own player to a loose ball and shoots (A now and then for set pieces), until both reach full time.
                for (int i = 0; i < 30000; i++)
                {
                    string[] moves = { host.Get(() => LocalMove()), client.Get(() => LocalMove()) };
                    if (moves[0] == null && moves[1] == null)
                    {
                        break;
                    }
                    host.Send(moves[0] == null ? "" : i % 20 == 0 && moves[0].StartsWith("Left") ? "A" : moves[0]);
                    client.Send(moves[1] == null ? "" : i % 20 == 0 && moves[1].StartsWith("Left") ? "A" : moves[1]);
                }
                // Only the host offers Proceed; both show the same final score, and the host's A takes both to the post-game screens.
                WaitBoth(host, client, "Proceed", 300);
                Assert.Equal(host.Get(match), client.Get(match));
                string[] hs = host.Screen.Replace("\r", "").Split('\n'), cs = client.Screen.Replace("\r", "").Split('\n');
                Assert.EndsWith(" " + hs[1] + "-" + hs[2], host.Get(match));
                Assert.Equal(hs[1] + "-" + hs[2], cs[1] + "-" + cs[2]);
                Assert.DoesNotContain("Proceed", client.Screen);
                PressBoth(host, client, "A");
                WaitBoth(host, client, "STAR PLAYERS", 300);
                WaitBoth(client, host, "STAR PLAYERS", 300);
            }
        }

        // Null at full time, else this instance's own pad: its player runs to the ball, and with the
        // ball runs at the other goal and shoots (right stick) from near it.
        private static string LocalMove()
        {
            if (Game.GameMan.GameState == GameManager.eGameState.FullTime)
            {
                return null;
            }
            foreach (Player p in Game.GameMan.HomeTeam.mPlayers.Concat(Game.GameMan.AwayTeam.mPlayers))
            {
                if (Game.GameMan.GameNet.IsLocalGamer(p.mPlayerControlled))
                {
                    if (Game.GameMan.MatchBall.mHeldBy != p)
                    {
                        return Push("LeftThumbstick", Game.GameMan.MatchBall.mPos - p.GetPos());
                    }
                    Microsoft.Xna.Framework.Vector3 to = p.mOpposition.mOurGoal - p.GetPos();
                    return Push(to.Length() < 10 ? "RightThumbstick" : "LeftThumbstick", to);
                }
            }
            return "";
        }

        private static string Push(string stick, Microsoft.Xna.Framework.Vector3 to)
        {
            if (Math.Abs(to.X) > Math.Abs(to.Y))
            {
                return stick + (to.X > 0 ? "Right" : "Left");
            }
            return stick + (to.Y > 0 ? "Up" : "Down");
        }

        [Fact]
        public void SystemLinkClientLeavingTheLobbyIsSeenByTheHost()
        {
            Environment.SetEnvironmentVariable("LACROSSE_NET_PORT", "31420");
            string name = Environment.UserName;
            using (GameRun host = GameRun.Start(true))
            using (GameRun client = GameRun.Start(true))
            {
                MeetInTheLobby(host, client, name);
                PressBoth(client, host, "B");
                WaitBoth(client, host, "start a server");
                for (int i = 0; i < 200 && Gamers(host) != 1; i++)
                {
                    host.Send("");
                    client.Send("");
                }
                Assert.Equal(1, Gamers(host));
                host.Send("");
                host.Send("");
                Assert.DoesNotContain(name + " (2)", host.Screen);
                Assert.Contains(name, host.Screen);
            }
        }

        [Fact]
        public void APrivateLiveServerTurnsAwayAPadJoiningFromTheCouch()
        {
            Environment.SetEnvironmentVariable("LACROSSE_NET_PORT", "31450");
            using (GameRun host = GameRun.Start(true))
            {
                host.WaitFor("start");
                host.Press("Start");
                host.WaitFor("network game");
                host.Press("DPadDown", "A");
                host.WaitFor("xbox live game");
                host.Press("DPadDown", "A");
                host.WaitFor("start a private server");
                host.Press("DPadDown", "A");
                host.WaitFor("Proceed\\Join");
                Assert.Equal(3, host.Get(() => Game.GameMan.GameNet.NetSession.PrivateGamerSlots));
                host.Press("2:A");
                host.WaitFor("only be joined by invitation", 50);
                Assert.Equal(1, Gamers(host));
            }
        }
    }
}
