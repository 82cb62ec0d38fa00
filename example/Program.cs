/*
 * Exits when Steam asks for a relaunch; otherwise waits on Update for stats, prints GlideTime and
 * raises it by one.
 */
using System;
using SteamNet;

if (!SteamWrapper.CanStart())
{
    Console.WriteLine("Steam relaunches the game.");
    return;
}
using (var steam = new SteamWrapper())
{
    if (!steam.RequestStats())
    {
        return;
    }
    while (!steam.StatsAvailable())
    {
        steam.Update();
    }
    Console.WriteLine("Glide time: " + steam.GlideTime);
    steam.GlideTime += 1;
}
