/*
 * Runs whole sessions through Session, which sets up the shared world and then each test's
 * commands, and checks the last camera or hud line printed, so every test starts from a new host.
 * A camera line gives the view's centre and size. The hud line splits at " | " into the state, the
 * shown target and the key hints.
 */
using System.Linq;
using Xunit;

namespace SpectatePlus.Tests
{
    /// <summary>One test a job of shared/jobs.md, with the commands given there.</summary>
    public class JobTests
    {
        /// <summary>
        /// Expected hud in the full-map overview with the default keys A and D; KeyButtonRebinds
        /// expects the same line with F in place of D.
        /// </summary>
        private const string FullMapHud = "hud: SPECTATING | Full Map | A | D | Follow player | Mouse to edge to pan | Scroll | Zoom";

        [Fact]
        public void LoadPatchesTheCameraAndRegistersWithUnbound()
        {
            // With no commands only the world is set up, which is enough for the load-time lines
            // to be printed.
            string[] output = Session.Run("");
            Assert.Contains("[Info   :Spectate+] Patched MapsExtended CameraHandler.UpdateTargets", output);
            Assert.Contains("Unbound: client-side mod com.exampleauthor.rounds.spectateplus", output);
            Assert.Contains(output, l => l.StartsWith("Unbound: credits Spectate+: EXA"));
            Assert.Contains("Unbound: menu Spectate+, in the pause menu too", output);
        }

        [Fact]
        public void OverviewShowsTheWholeMapWhenTheHumanDies()
        {
            // kill 0 kills player 0, the world's only local human, which the spectate view needs.
            Assert.Equal("camera 0.00 0.00 size 40.00", Session.Camera("kill 0;frames 2"));
        }

        [Fact]
        public void FollowCyclesTheLivingPlayersClampedToTheMap()
        {
            Assert.Equal("camera 15.56 10.00 size 25.00", Session.Camera("kill 0;key D;frames 2"));
        }

        [Fact]
        public void FullMapKeyUnfollows()
        {
            // Only the last two camera lines are compared: the view after S shows the full map,
            // and D afterwards follows a player again.
            string[] cameras = Session.Run("kill 0;key D;frames 1;scroll 1;frames 1;key S;frames 2;key D;frames 2").Where(l => l.StartsWith("camera ")).ToArray();
            Assert.Equal(new[] { "camera 0.00 0.00 size 40.00", "camera 15.56 10.00 size 25.00" }, cameras.TakeLast(2));
        }

        [Fact]
        public void ScrollZoomKeepsThePointUnderTheCursor()
        {
            Assert.Equal("camera 0.00 2.40 size 35.20", Session.Camera("kill 0;frames 2;mouse 1440 810;scroll 1;frames 2"));
        }

        [Fact]
        public void EdgePanStopsAtTheMapEdge()
        {
            Assert.Equal("camera 40.20 0.00 size 11.14", Session.Camera("kill 0;frames 2;scroll 10;frames 1;mouse 1919 540;frames 600"));
        }

        [Fact]
        public void ControllerDPadFollows()
        {
            Assert.Equal("camera 15.56 10.00 size 25.00", Session.Camera("kill 0;pad dpadright;frames 2"));
        }

        [Fact]
        public void CameraIgnoresLocalBotsWhileAlive()
        {
            Assert.Equal("camera 0.00 0.00 size 20.00", Session.Camera("frames 2"));
        }

        [Fact]
        public void HudShowsTheTargetAndTheKeys()
        {
            Assert.Equal(FullMapHud, Session.Hud("kill 0;frames 2"));
        }

        [Fact]
        public void MenuToggleAndResetChangeTheSettings()
        {
            string[] output = Session.Run("menu;toggle Camera ignores bots;frames 2;click Reset to defaults;frames 2");
            Assert.Equal(new[] { "camera 5.00 1.25 size 20.00", "camera 0.00 0.00 size 20.00" }, output.Where(l => l.StartsWith("camera ")));
            Assert.Equal(new[] { "on", "off", "on" }, output.Where(l => l.EndsWith(" Camera ignores bots while alive")).Select(l => l.Split(' ')[1]));
        }

        [Fact]
        public void KeyButtonRebinds()
        {
            string[] output = Session.Run("menu;click Follow next player;key F;frames 1;menu;kill 0;frames 2");
            Assert.Equal("button Follow next player: F", output.Last(l => l.StartsWith("button Follow next")));
            // Relies on the hud being the last line printed, after D was rebound to F.
            Assert.Equal("hud: SPECTATING | Full Map | A | F | Follow player | Mouse to edge to pan | Scroll | Zoom", output.Last());
        }
    }
}
