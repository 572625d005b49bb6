/*
 * Drives the game through Play with scripted pad lines and fixed frame times, then checks which
 * animation clip each character runs: an action clip plays once before idle returns, idle clips
 * switch no sooner than every five seconds, and the beast's clip loops. Controller and Clip fetch
 * a character's controller through Play.Get, and PlayerTests uses them too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ShadowMap.VEngine;
using Xclna.Xna.Animation;
using Xunit;

namespace ShadowMap.Tests
{
    public class CharacterTests
    {
        public static AnimationController Controller(VCharacter character)
        {
            return Play.Get<AnimationController>(character, typeof(VCharacter), "controller");
        }

        public static string Clip(VCharacter character)
        {
            return Controller(character).AnimationSource.Name;
        }

        [Fact]
        public void EachActionButtonPlaysItsClipOnceThenIdleResumes()
        {
            // Clips of 0.8 to 1.2 s; frames of 0.1 s.
            string[] buttons = { "A", "B", "X", "Y" };
            string[] clips = { "attack3", "attack2", "attack1", "jump" };
            Play play = new Play(Play.Lines(buttons.SelectMany(b => new[] { b }.Concat(Enumerable.Repeat("", 15))).ToArray()), 0.1);
            VCharacter dwarf = play.Field<VPlayer>("player").ThirdPersonCharacter;
            for (int i = 0; i < buttons.Length; i++) {
                play.Frames(8);
                Assert.Equal(clips[i], Clip(dwarf));
                Assert.True(dwarf.IsAnimating);
                // Another 0.8 s makes 1.6 s since the press, past the longest clip of 1.2 s.
                play.Frames(8);
                Assert.StartsWith("idle", Clip(dwarf));
                Assert.False(dwarf.IsAnimating);
            }
        }

        [Fact]
        public void StandingStillPicksAnIdleClipEveryFiveSeconds()
        {
            Play play = new Play("", 0.5);
            VCharacter dwarf = play.Field<VPlayer>("player").ThirdPersonCharacter;
            HashSet<string> seen = new HashSet<string>();
            string last = Clip(dwarf);
            int lastChange = 0;
            for (int frame = 1; frame <= 300; frame++) {
                play.Frames(1);
                if (Clip(dwarf) != last) {
                    // At 0.5 s a frame, 10 frames are 5 s; the 300 frames cover 150 s, and both
                    // idle0 and idle1 must appear in that time.
                    Assert.True(frame - lastChange >= 10, "idle changed within 5 s");
                    last = Clip(dwarf);
                    lastChange = frame;
                }
                seen.Add(last);
            }
            Assert.Equal(new[] { "idle0", "idle1" }, seen.OrderBy(s => s));
        }

        [Fact]
        public void TheBeastLoopsLookAround()
        {
            Play play = new Play("", 0.5);
            play.Frames(20);
            AnimationController beast = Controller(play.Field<VCharacter[]>("characters")[0]);
            // A 4 s clip, 10 s on.
            Assert.Equal("LookAround", beast.AnimationSource.Name);
            Assert.True(beast.IsRunning);
            // Looping wraps the time: 10 s less two whole 4 s plays leaves 2 s.
            Assert.Equal(TimeSpan.FromSeconds(2), beast.ElapsedTime);
        }
    }
}
