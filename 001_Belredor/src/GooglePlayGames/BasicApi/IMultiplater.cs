using UnityEngine;

namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Contains the data describing an incoming invitation.
    /// </summary>
    public delegate void InvitationReceivedDelegate(Multiplayer.Invitation invitation,
        bool shouldAutoAccept);
}
