// Stands in for the Steam client and its steam_api library: a connection that queues results and
// delivers them only from RunCallbacks. The launch check always asks for a relaunch through Steam.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        private static readonly Queue<Action> pending = new Queue<Action>();

        private static bool connected;

        public static bool RestartAppIfNecessary(uint appId)
        {
            return true;
        }

        public static bool Init()
        {
            connected = true;
            return true;
        }

        public static void Shutdown()
        {
            connected = false;
            SteamUserStats.statsReceived = false;
            pending.Clear();
        }

        public static void RunCallbacks()
        {
            for (int due = pending.Count; due > 0 && pending.Count > 0; due--)
            {
                pending.Dequeue()();
            }
        }

        internal static bool Queue(Action result)
        {
            if (connected)
            {
                pending.Enqueue(result);
            }
            return connected;
        }
    }
}
