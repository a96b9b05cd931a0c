// Stand-in for Xbox 360 controllers on a machine that has none: where SDL reports no game controller,
// two virtual game controllers are attached through SDL on PlayerIndex.One and Two, so that the game,
// which pauses while its pad is not connected, can be played from the keyboard. Each keeps the
// motor levels that GamePad.SetVibration last sent it.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace LinkPop
{
    public static class VirtualControllers
    {
        const string sdl = "libSDL2-2.0.so.0";
        const ushort gameControllerType = 1; // SDL_JOYSTICK_TYPE_GAMECONTROLLER

        [StructLayout(LayoutKind.Sequential)]
        struct VirtualJoystickDesc // SDL_VirtualJoystickDesc, version 1
        {
            public ushort version, type, naxes, nbuttons, nhats, vendorId, productId, padding;
            public uint buttonMask, axisMask;
            public IntPtr name, userdata, update, setPlayerIndex, rumble, rumbleTriggers, setLED, sendEffect;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct ButtonBind // SDL_GameControllerButtonBind
        {
            public int bindType, index, hatMask;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int RumbleCallback(IntPtr userdata, ushort lowFrequency, ushort highFrequency);

        [DllImport(sdl)] static extern int SDL_NumJoysticks();
        [DllImport(sdl)] static extern int SDL_IsGameController(int index);
        [DllImport(sdl)] static extern int SDL_JoystickAttachVirtualEx(ref VirtualJoystickDesc desc);
        [DllImport(sdl)] static extern IntPtr SDL_GameControllerOpen(int index);
        [DllImport(sdl)] static extern IntPtr SDL_GameControllerGetJoystick(IntPtr controller);
        [DllImport(sdl)] static extern ButtonBind SDL_GameControllerGetBindForAxis(IntPtr controller, int axis);
        [DllImport(sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        static readonly RumbleCallback rumble = Rumble;
        static readonly Vector2[] vibration = new Vector2[2];

        public static void Attach()
        {
            for (int i = 0; i < SDL_NumJoysticks(); i++)
                if (SDL_IsGameController(i) == 1)
                    return;

            for (int pad = 0; pad < 2; pad++)
            {
                VirtualJoystickDesc desc = new VirtualJoystickDesc
                {
                    version = 1,
                    type = gameControllerType,
                    naxes = 6,
                    nbuttons = 11,
                    nhats = 1,
                    name = Marshal.StringToHGlobalAnsi("Virtual Xbox 360 Controller " + (pad + 1)),
                    userdata = (IntPtr)pad,
                    rumble = Marshal.GetFunctionPointerForDelegate(rumble),
                };
                IntPtr controller = SDL_GameControllerOpen(SDL_JoystickAttachVirtualEx(ref desc));
                // the sticks rest centred and the triggers (SDL_CONTROLLER_AXIS_TRIGGERLEFT and TRIGGERRIGHT, 4 and 5) released
                for (int axis = 0; axis <= 5; axis++)
                    SDL_JoystickSetVirtualAxis(SDL_GameControllerGetJoystick(controller), SDL_GameControllerGetBindForAxis(controller, axis).index, axis < 4 ? (short)0 : short.MinValue);
            }
        }

        // The left (low frequency) and right (high frequency) motor levels, 0 to 1.
        public static Vector2 Vibration(PlayerIndex index)
        {
            return vibration[(int)index];
        }

        static int Rumble(IntPtr userdata, ushort lowFrequency, ushort highFrequency)
        {
            vibration[(int)userdata] = new Vector2(lowFrequency / 65535f, highFrequency / 65535f);
            return 0;
        }
    }
}
