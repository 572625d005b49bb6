/*
 * Runs Game1 end to end, using Console as both the pad and the screen: each input line is one
 * frame's pad state, and each output line is one drawn frame, from which Play.Techniques and
 * Play.Texts take the techniques used and the texts shown. Start runs the game on a pool thread
 * and returns the captured output once Run returns. The last two tests step the game through Play
 * instead, reading its fields by name to check the mode cycle, the caption timing and the penumbra
 * map handed to the skinning effect.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Graphics;
using ShadowMap;
using Xunit;

namespace ShadowMap.Tests
{
    public class GameTests
    {
        /// <summary>
        /// Each constant is the expected order of techniques in one frame, with a count such as x11
        /// after a name, as Play.Techniques reports it; SSM frames give TsmFrame too.
        /// </summary>
        private const string TsmFrame = "DepthMap TrunkDepth x11 TreeDepth x5 SkinDepth x2 SkyBox x6 " +
            "TrapezoidalShadowMap TrunkHardShadow x11 TreeScene x5 SkinHardShadow x2 River AlphaStretch";
        private const string JsmFrame = "DepthMap TrunkDepth x11 TreeDepth x5 SkinDepth x2 FindBoundary JfaLight_Penumbra x7 " +
            "SkyBox x6 JfaLightSoftShadow TrunkSoftShadow x11 TreeScene x5 SkinSoftShadow x2 River BlueChannel";

        private static Task<StringWriter> Start(Game1 game, string pad)
        {
            // Console.SetIn and SetOut are process-wide, so anything else that uses the console
            // while the game runs shares this pad and this screen.
            Console.SetIn(new StringReader(pad));
            StringWriter screen = new StringWriter();
            Console.SetOut(screen);
            // The task ends only when Run returns, so callers race it against Task.Delay to tell a
            // finished run from one still going.
            return Task.Run(() => { game.Run(); return screen; });
        }

        [Fact]
        public async Task StartShowsTheTsmFrameWithHudAndCaptionAtSixtyFramesASecondUntilBack()
        {
            Task<StringWriter> run;
            using (Game1 game = new Game1()) {
                // 140 idle frames, about 2.3 s at 60 a second, give the counter time to show a
                // rate before Back is read.
                run = Start(game, Play.Lines(Enumerable.Repeat("", 140).Append("Back").ToArray()));
                // Back ends the run.
                Assert.Same(run, await Task.WhenAny(run, Task.Delay(20000)));
            }
            // Each non-empty output line is one frame.
            string[] frames = (await run).ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal(TsmFrame, Play.Techniques(frames[0]));
            Assert.Equal(new[] { "FPS:0", "Controls:", "Thumbstick: Player Movement", "A,B,X,Y: Actions",
                "LB/RB: Change Shadow Mode", "Shadow Map (Trapezoidal Space)", "Trapezoidal Shadow Map (TSM)" },
                Play.Texts(frames[0]));
            // The last frame's counter must read between 50 and 62.
            int fps = int.Parse(Play.Texts(frames.Last())[0].Substring("FPS:".Length));
            Assert.InRange(fps, 50, 62);
        }

        [Fact]
        public async Task AnUnpluggedPadLeavesTheGameRunning()
        {
            Game1 game = new Game1();
            Task<StringWriter> run = Start(game, "");
            // With no pad lines, the game must still be running after 2.5 s, and Exit must then
            // end Run within 5 s.
            Assert.NotSame(run, await Task.WhenAny(run, Task.Delay(2500)));
            game.Exit();
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(5000)));
            // A second's frames went by: the counter shows them.
            Assert.Contains((await run).ToString().Split('\n'), frame => frame.Contains("| FPS:") && !frame.Contains("| FPS:0 "));
        }

        [Fact]
        public void ShoulderButtonsCycleTheModesOnceAPressWithTheirFramesAndCaptions()
        {
            // At 1/60 s a frame: frame 1 presses RightShoulder (TSM to JSM), frames 2 and 3 hold
            // it, frame 5 presses again (to SSM), frame 7 again (back to TSM), and frames 9 and 10
            // press and hold LeftShoulder.
            Play play = new Play(Play.Lines("RightShoulder", "RightShoulder", "RightShoulder", "",
                "RightShoulder", "", "RightShoulder", "", "LeftShoulder", "LeftShoulder"), 1 / 60.0);

            string frame = play.Frames(1).Last();
            Assert.Equal(JsmFrame, Play.Techniques(frame));
            // Skip(5) drops the FPS line and the four control lines, leaving the map label and the
            // caption.
            Assert.Equal(new[] { "Penumbra Map (Trapezoidal Space)", "JFA-L Soft Shadow Map (JSM)" }, Play.Texts(frame).Skip(5));
            // The characters, drawn last, take the penumbra map just computed.
            object penumbra = typeof(EffectParameter).GetProperty("Value", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(play.Field<Effect>("skinEffect").Parameters["PenumbraMap"]);
            Assert.Same(play.Field<Texture2D[]>("penumbraMap")[play.Field<int>("currentTexture")], penumbra);
            // Held, it switches once.
            Assert.Equal(frame.Substring(frame.IndexOf(':')), play.Frames(3).Last().Substring(frame.IndexOf(':')));

            frame = play.Frames(1).Last();
            // SSM draws the same techniques as TSM; only the captions tell the two apart.
            Assert.Equal(TsmFrame, Play.Techniques(frame));
            Assert.Equal(new[] { "Shadow Map (Light Space)", "Standard Shadow Map (SSM)" }, Play.Texts(frame).Skip(5));
            // Frames 6 and 7: the press on frame 7 completes the cycle back to TSM.
            frame = play.Frames(2).Last();
            Assert.Equal(new[] { "Shadow Map (Trapezoidal Space)", "Trapezoidal Shadow Map (TSM)" }, Play.Texts(frame).Skip(5));
            // Frames 8 to 10: LeftShoulder steps back once, from TSM to SSM, even though it is
            // still held on frame 10.
            frame = play.Frames(3).Last();
            Assert.Equal(new[] { "Shadow Map (Light Space)", "Standard Shadow Map (SSM)" }, Play.Texts(frame).Skip(5));
        }

        [Fact]
        public void TheCaptionFadesInStaysAndLeavesAfterElevenSecondsAndRestartsWhenSwitchedAgain()
        {
            // At 0.5 s a frame, pad index 23 is frame 24 (12 s) and index 42 is frame 43 (21.5 s).
            string[] pad = Enumerable.Repeat("", 45).ToArray();
            pad[23] = "RightShoulder";
            pad[42] = "LeftShoulder";
            Play play = new Play(Play.Lines(pad), 0.5);

            // Frame 21 (10.5 s) still shows the first caption; frame 22 (11 s) has one text fewer
            // than the seven of the first frame, because the caption is gone.
            Assert.Contains("Trapezoidal Shadow Map (TSM)", Play.Texts(play.Frames(21).Last()));
            Assert.Equal(6, Play.Texts(play.Frames(1).Last()).Length);
            // Frames 23 and 24: RightShoulder on frame 24 brings up the JSM caption.
            Assert.Contains("JFA-L Soft Shadow Map (JSM)", Play.Texts(play.Frames(2).Last()));
            // Switched again while leaving: the caption starts over, listed once.
            Assert.Contains("Trapezoidal Shadow Map (TSM)", Play.Texts(play.Frames(19).Last()));
            // The restarted caption replaces the leaving one, so the count stays at 1.
            Assert.Equal(1, play.Field<int>("numOfAnimText"));
            // Frames 44 to 63 still show it; frame 64, 21 frames after frame 43, drops it, the
            // same 21 frames the first caption lasted from frame 1 to frame 22.
            Assert.Contains("Trapezoidal Shadow Map (TSM)", Play.Texts(play.Frames(20).Last()));
            Assert.Equal(6, Play.Texts(play.Frames(1).Last()).Length);
        }
    }
}
