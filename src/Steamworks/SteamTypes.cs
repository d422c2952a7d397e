/*
 * Declares an audio playback status enum and a struct laid out for native interop.
 */
using System;
using System.Runtime.InteropServices;

namespace Steamworks
{
    public enum AudioPlayback_Status
    {
        AudioPlayback_Undefined = 0,
        AudioPlayback_Playing = 1,
        AudioPlayback_Paused = 2,
        AudioPlayback_Idle = 3
    }

    /// <summary>
    /// Sequential layout with 8-byte packing fixes the field order. On 64-bit the pointer sits at
    /// offset 8 and the struct totals 24 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CallbackMsg_t
    {
        public int m_hSteamUser;
        public int m_iCallback;
        public IntPtr m_pubParam;
        public int m_cubParam;
    }
}
