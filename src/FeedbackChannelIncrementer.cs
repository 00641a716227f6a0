/*
 * Hands out increasing channel numbers from one shared static counter, starting at 1.
 */
using MoreMountains.Tools;
using UnityEngine;

public static class FeedbackChannelIncrementer
{
    private static int _currentChannel = 0;

    public static int GetAvailableChannel()
    {
        _currentChannel += 1;
        return _currentChannel;
    }
}
