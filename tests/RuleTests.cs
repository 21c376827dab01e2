/*
 * Pins down, one case per row, when spectating starts, the order of following, the camera's
 * limits, controller input, bot detection, naming and the settings menu, all through Session's
 * command strings. Most rows begin with kill 0 so that the world's only local human is dead.
 */
using System.Linq;
using Photon.Pun;
using Xunit;

namespace SpectatePlus.Tests
{
    /// <summary>The rules that the jobs rest on, through the host's commands.</summary>
    public class RuleTests
    {
        /// <summary>
        /// One remote player and no local human at all; the row using it expects no spectating.
        /// </summary>
        private const string NoLocalHuman = "map 3240 2160 1080;player 1 remote 30 10 Ann";

        /// <summary>
        /// The first two rows differ only in the map's second number, 1101 against 1103, so the
        /// size at which spectating starts lies between them; the other rows stop it by removing
        /// the map, giving it zero width, pick on, or the menu's Enable toggle.
        /// </summary>
        [Theory]
        [InlineData("map 1920 1101 1080;kill 0;frames 2", false)]
        [InlineData("map 1920 1103 1080;kill 0;frames 2", true)]
        [InlineData("map none;kill 0;frames 2", false)]
        [InlineData("map 0 2160 1080;kill 0;frames 2", false)]
        [InlineData("pick on;kill 0;frames 2", false)]
        [InlineData("menu;toggle Enable Spectate+;kill 0;frames 2", false)]
        [InlineData("frames 2", false, NoLocalHuman)]
        public void SpectatesOnlyWhenEveryLocalHumanIsDeadOnALargeMap(string commands, bool spectates, string world = Session.World)
        {
            Assert.Equal(spectates, Session.Hud(commands, world).StartsWith("hud: SPECTATING"));
        }

        /// <summary>
        /// Ids run 0 to 3 with Ann 1, Bob 2 and the bot 3; from the overview D steps up and A steps
        /// down, wrapping past the ends, so A picks the highest id, 5 when Eve is added. Killing
        /// the target moves on to the next living id, and with no one left the view falls back to
        /// Full Map.
        /// </summary>
        [Theory]
        [InlineData("key D;frames 1;key D;frames 2", "Bob")]
        [InlineData("key D;frames 1;key D;frames 1;key D;frames 1;key D;frames 2", "Ann")]
        [InlineData("key A;frames 2", "Bot 4")]
        [InlineData("player 5 remote 5 5 Eve;player 4 remote 4 4 Dan;key A;frames 2", "Eve")]
        [InlineData("key D;frames 1;key A;frames 2", "Bot 4")]
        [InlineData("key D;frames 1;key D;frames 1;kill 2;frames 2", "Bot 4")]
        [InlineData("key A;frames 1;kill 3;frames 2", "Ann")]
        [InlineData("key D;frames 1;kill 1;kill 2;kill 3;frames 2", "Full Map")]
        public void FollowStepsThroughTheLivingByPlayerId(string commands, string shown)
        {
            Assert.Equal(shown, Session.Hud("kill 0;" + commands).Split(" | ")[1]);
        }

        /// <summary>
        /// Ann moved to 30 30 gives y 15.00, held inside the map; the narrower map in the second
        /// row puts x at 0.00.
        /// </summary>
        [Theory]
        [InlineData("move 1 30 30;", "camera 15.56 15.00 size 25.00")]
        [InlineData("map 1920 2160 1080;", "camera 0.00 10.00 size 25.00")]
        public void FollowedViewStaysInsideTheMapOrCentresOnANarrowOne(string setup, string camera)
        {
            Assert.Equal(camera, Session.Camera(setup + "kill 0;key D;frames 2"));
        }

        /// <summary>
        /// Whatever the scroll count, the size stays between 10, half the 20 seen while alive, and
        /// 40, the full map.
        /// </summary>
        [Theory]
        [InlineData("scroll 20;frames 2", "camera 0.00 0.00 size 10.00")]
        [InlineData("scroll -5;frames 2", "camera 0.00 0.00 size 40.00")]
        [InlineData("key D;frames 1;scroll 1;frames 2", "camera 20.89 10.00 size 22.00")]
        [InlineData("key D;frames 1;scroll 30;frames 1;scroll -1;frames 2", "camera 30.00 10.00 size 11.36")]
        [InlineData("key D;frames 1;scroll -30;frames 1;scroll 1;frames 2", "camera 0.00 4.80 size 35.20")]
        public void ZoomStaysBetweenHalfTheNormalViewAndTheFullMap(string commands, string camera)
        {
            Assert.Equal(camera, Session.Camera("kill 0;frames 1;" + commands));
        }

        /// <summary>
        /// Each row zooms in first so there is room to pan; panning left ends at -40.20, the mirror
        /// of the right-edge stop, and while following, the screen edge moves nothing.
        /// </summary>
        [Theory]
        [InlineData("mouse 1919 540;frames 30", "camera 7.96 0.00 size 11.14")]
        [InlineData("mouse 0 540;frames 600", "camera -40.20 0.00 size 11.14")]
        [InlineData("key D;mouse 1919 540;frames 60", "camera 15.56 10.00 size 25.00")]
        public void EdgePanMovesTheOverviewOnly(string commands, string camera)
        {
            Assert.Equal(camera, Session.Camera("kill 0;scroll 10;frames 1;" + commands));
        }

        /// <summary>
        /// The D-pad mirrors A, D and S, the bumpers change the followed size a little each way,
        /// the stick pans, and with Controller support off the D-pad does nothing.
        /// </summary>
        [Theory]
        [InlineData("pad dpadleft;frames 2", "camera 10.00 0.00 size 25.00")]
        [InlineData("pad dpadright;frames 1;pad rb;frames 2", "camera 16.12 10.00 size 24.68")]
        [InlineData("pad dpadright;frames 1;pad lb;frames 2", "camera 14.98 10.00 size 25.32")]
        [InlineData("pad dpadright;frames 1;pad dpaddown;frames 2", "camera 0.00 0.00 size 40.00")]
        [InlineData("scroll 10;frames 1;pad stick 1 0;frames 30", "camera 8.08 0.00 size 11.14")]
        [InlineData("menu;toggle Controller support;pad dpadright;frames 2", "camera 0.00 0.00 size 40.00")]
        public void ControllerFollowsZoomsAndPans(string commands, string camera)
        {
            Assert.Equal(camera, Session.Camera("kill 0;" + commands));
        }

        /// <summary>
        /// An ai player is left out of the alive camera like a bot; a remote one at the same spot
        /// moves the view.
        /// </summary>
        [Theory]
        [InlineData("player 3 ai 10 0", "camera 0.00 0.00 size 20.00")]
        [InlineData("player 3 remote 10 0", "camera 5.00 1.25 size 20.00")]
        public void LocalBotsAreFoundByPlayerAiToo(string player3, string camera)
        {
            Assert.Equal(camera, Session.Camera("frames 2", Session.World.Replace("player 3 bot 10 0", player3)));
        }

        [Theory]
        [InlineData("player 4 remote 40 20 Ann", false, "Ann (2)")]
        [InlineData("player 4 remote 40 20", false, "Player 5")]
        [InlineData("player 4 remote 40 20 Cid", true, "Player 5")]
        public void NamesComeFromTheOwnersNickname(string player4, bool offline, string shown)
        {
            // OfflineMode is static, so finally puts it back for the tests that follow.
            PhotonNetwork.OfflineMode = offline;
            try
            {
                Assert.Equal(shown, Session.Hud(player4 + ";kill 0;key A;frames 2").Split(" | ")[1]);
            }
            finally
            {
                PhotonNetwork.OfflineMode = false;
            }
        }

        [Fact]
        public void HudFadesOutOverTwelveFrames()
        {
            // After revive 0 the hud still shows SPECTATING for eleven frames and is gone by the
            // twelfth.
            string[] huds = Session.Run("kill 0;frames 20;revive 0;frames 11;frames 1").Where(l => l.StartsWith("hud: ")).ToArray();
            Assert.Equal(new[] { "hud: SPECTATING", "hud: -" }, huds.TakeLast(2).Select(l => l.Split(" | ")[0]));
        }

        [Fact]
        public void SlidersStoreRoundedValuesAndPercentAsAFraction()
        {
            // 1.2345 comes back as 1.23, Edge size 7 as 0.07, and Scroll zoom speed 9 as 3.
            Session.Run("menu;slide Pan speed 1.2345;slide Edge size 7;slide Scroll zoom speed 9");
            Assert.Equal(1.23f, SpectatePlus.EdgePanSpeed.Value);
            Assert.Equal(0.07f, SpectatePlus.EdgePanMargin.Value);
            Assert.Equal(3f, SpectatePlus.ScrollZoomSpeed.Value);
        }

        [Fact]
        public void ResetRestoresEverySettingAndItsWidget()
        {
            string[] output = Session.Run("menu;slide Pan speed 2;slide Edge size 7;toggle Show;click Follow next;key F;frames 1;click Reset to defaults");
            string[] widgets = output.Where(l => l.StartsWith("toggle ") || l.StartsWith("slider ") || l.StartsWith("button ")).ToArray();
            // The first 14 widget lines must equal the last 14, so every widget shows its default
            // again after Reset.
            Assert.Equal(widgets.Take(14), widgets.TakeLast(14));
            Assert.Equal(UnityEngine.KeyCode.D, SpectatePlus.FollowNextKey.Value);
            Assert.Equal(1.5f, SpectatePlus.EdgePanSpeed.Value);
        }

        [Fact]
        public void RebindSkipsMouseButtonsAndEscapeCancels()
        {
            // Mouse0 leaves the button waiting, and Escape ends the wait with D kept; 27 is the
            // length of the line's prefix.
            string[] output = Session.Run("menu;click Follow next player;key Mouse0;frames 1;menu;key Escape;frames 1;menu");
            Assert.Equal(new[] { "D", "press a key...", "press a key...", "D" },
                output.Where(l => l.StartsWith("button Follow next player: ")).Select(l => l.Substring(27)));
        }

        [Fact]
        public void KeysDoNoSpectateActionWhileARebindWaits()
        {
            // D pressed while the rebind waits does not follow, so the view stays on the full map.
            Assert.Equal("camera 0.00 0.00 size 40.00", Session.Camera("kill 0;frames 1;menu;click Follow next player;key D;frames 2"));
        }
    }
}
