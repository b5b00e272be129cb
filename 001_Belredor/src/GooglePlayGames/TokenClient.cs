using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.Native.PInvoke;
using UnityEngine;

namespace GooglePlayGames
{
  // Retrieves authorization codes and OAuth tokens for a signed-in user.
  internal interface TokenClient
  {
    string GetEmail();

    /// <summary>
    /// Callback form of GetEmail: the address arrives with a CommonStatusCodes value instead of as
    /// a return value.
    /// </summary>
    void GetEmail(Action<CommonStatusCodes, string> callback);

    string GetAccessToken();

    void GetIdToken(string serverClientId, Action<string> idTokenCallback);

    void SetRationale(string rationale);
  }
}
