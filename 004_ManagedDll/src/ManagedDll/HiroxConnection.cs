/*
 * Wraps HiroxSDKCommunicator: connect with a window handle, send a string only while connected,
 * then disconnect.
 */
using System;
using static ManagedCSharp.HiroxSDKCommunicator;

namespace ManagedDll {
	public class HiroxConnection {
		public unsafe static void ConnectToHirox(HWND__* hwnd) {
			ConnectHiroxSDK((nint)hwnd);
		}

		public unsafe static bool GetImageFromHirox(char* str) {
			// Copies str up to its null terminator.
			string s = new string(str);
			if (IsSDKConnected()) {
				return SendMessage(s);
			}
			return false;
		}

		public static void Cleanup() {
			DisconnectHiroxSDK(false);
		}
	}
}
