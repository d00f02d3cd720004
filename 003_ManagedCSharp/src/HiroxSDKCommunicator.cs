using System;
using HiroxSdk;

namespace ManagedCSharp
{
    /// <summary>
    /// Talks to the Hirox microscope through its SDK.
    /// </summary>
    public static class HiroxSDKCommunicator
    {
        private static HiroxDevice device;

        /// <summary>
        /// Connects; hwnd is the host window that the SDK reports to.
        /// </summary>
        public static void ConnectHiroxSDK(IntPtr hwnd)
        {
            var connecting = new HiroxDevice();
            if (connecting.Connect(hwnd))
            {
                device = connecting;
            }
        }

        public static bool IsSDKConnected()
        {
            return device != null;
        }

        /// <summary>
        /// Hands the message to the SDK; for an image it is the path of the file to take.
        /// </summary>
        public static bool SendMessage(string message)
        {
            return device != null && device.Send(message);
        }

        /// <summary>
        /// closeApplication also closes the microscope's own program.
        /// </summary>
        public static void DisconnectHiroxSDK(bool closeApplication)
        {
            device?.Disconnect(closeApplication);
            device = null;
        }
    }
}
