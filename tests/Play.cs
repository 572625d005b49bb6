using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ShadowMap;
using Xunit;

// The game reads the pad from standard input and prints its frames to standard output, so the
// tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShadowMap.Tests
{
    /// <summary>
    /// Game1 driven frame by frame: each line of pad is the pad's state for one frame, and each
    /// frame advances the game's time by secondsPerFrame.
    /// </summary>
    internal class Play : Game1
    {
        private StringWriter screen = new StringWriter();

        public Play(string pad, double secondsPerFrame)
        {
            Console.SetIn(new StringReader(pad));
            Console.SetOut(this.screen);
            IsFixedTimeStep = true;
            TargetElapsedTime = TimeSpan.FromSeconds(secondsPerFrame);
            Initialize();
        }

        /// <summary>
        /// Runs the frames and returns the frame lines printed so far.
        /// </summary>
        public string[] Frames(int count)
        {
            for (int i = 0; i < count; i++) {
                Tick();
            }
            return this.screen.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        public T Field<T>(string name)
        {
            return Get<T>(this, typeof(Game1), name);
        }

        public static T Get<T>(object owner, Type type, string name)
        {
            return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// The techniques of a frame line, before its texts.
        /// </summary>
        public static string Techniques(string frame)
        {
            return frame.Substring(frame.IndexOf(": ") + 2).Split(" | ")[0];
        }

        public static string[] Texts(string frame)
        {
            return frame.Split(" | ").Skip(1).ToArray();
        }

        public static string Lines(params string[] lines)
        {
            return string.Join("\n", lines) + "\n";
        }
    }
}
