// Stand-in for XNA Framework 1.0's game pad (Microsoft.Xna.Framework.Input). The pad of PlayerIndex.One
// reads standard input: each frame takes the next line as the pad's new state and packet. A line
// names the pressed buttons (A B X Y Back LeftShoulder RightShoulder) and the sticks as
// LeftStick=x,y and RightStick=x,y; an empty line releases all. At the end of input the pad is
// unplugged.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState
    {
        Released,
        Pressed
    }

    public struct GamePadButtons
    {
        public ButtonState A { get; internal set; }
        public ButtonState B { get; internal set; }
        public ButtonState X { get; internal set; }
        public ButtonState Y { get; internal set; }
        public ButtonState Back { get; internal set; }
        public ButtonState LeftShoulder { get; internal set; }
        public ButtonState RightShoulder { get; internal set; }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; internal set; }
        public Vector2 Right { get; internal set; }
    }

    public struct GamePadState
    {
        public bool IsConnected { get; internal set; }
        public int PacketNumber { get; internal set; }
        public GamePadButtons Buttons { get; internal set; }
        public GamePadThumbSticks ThumbSticks { get; internal set; }
    }

    public static class GamePad
    {
        private static GamePadState state = new GamePadState { IsConnected = true };

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return state;
        }

        /// <summary>
        /// Called by the game loop before each Update.
        /// </summary>
        internal static void NextFrame()
        {
            string line = Console.In.ReadLine();
            if (line == null) {
                state = new GamePadState { PacketNumber = state.PacketNumber };
                return;
            }
            GamePadButtons buttons = new GamePadButtons();
            GamePadThumbSticks sticks = new GamePadThumbSticks();
            foreach (string word in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) {
                string[] pair = word.Split('=');
                switch (pair[0]) {
                    case "A": buttons.A = ButtonState.Pressed; break;
                    case "B": buttons.B = ButtonState.Pressed; break;
                    case "X": buttons.X = ButtonState.Pressed; break;
                    case "Y": buttons.Y = ButtonState.Pressed; break;
                    case "Back": buttons.Back = ButtonState.Pressed; break;
                    case "LeftShoulder": buttons.LeftShoulder = ButtonState.Pressed; break;
                    case "RightShoulder": buttons.RightShoulder = ButtonState.Pressed; break;
                    case "LeftStick": sticks.Left = ReadStick(pair[1]); break;
                    case "RightStick": sticks.Right = ReadStick(pair[1]); break;
                    default: throw new FormatException("Unknown pad input: " + word);
                }
            }
            state = new GamePadState {
                IsConnected = true, PacketNumber = state.PacketNumber + 1, Buttons = buttons, ThumbSticks = sticks
            };
        }

        private static Vector2 ReadStick(string value)
        {
            string[] xy = value.Split(',');
            return new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
        }
    }
}
