/*
 * Delegate type that reports a double progress value for an id and is answered by a bool callback.
 */
using UnityEngine;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.Native.PInvoke;


namespace GooglePlayGames
{
    internal delegate void ReportProgress(string id, double progress,
        System.Action<bool> callback);
}
