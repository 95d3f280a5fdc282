// Stand-in for the Tilt Five wand's input (a device, which cannot be had here): only the members
// that SatelliteManager calls, and Press, which the example calls as the person pressing a button.
using System.Collections.Generic;
using UnityEngine;

namespace TiltFive
{
    public enum ControllerIndex
    {
        Right
    }

    public enum PlayerIndex
    {
        One
    }

    public static class Input
    {
        public enum WandButton
        {
            T5,
            A,
            Y,
            One,
            Two
        }

        static readonly Dictionary<WandButton, int> pressedAfterFrame = new Dictionary<WandButton, int>();

        // The button is down during the one frame after it is pressed.
        public static void Press(WandButton button) => pressedAfterFrame[button] = Time.frameCount;

        public static bool TryGetButtonDown(WandButton button, out bool buttonDown, ControllerIndex controllerIndex, PlayerIndex playerIndex)
        {
            buttonDown = pressedAfterFrame.TryGetValue(button, out int frame) && frame == Time.frameCount - 1;
            return true;
        }
    }
}
