/*
 * Messages carry the group ID they were sent for, and the receiving SessionBase drops any whose ID
 * differs from its own. CreateEvent turns a message into an event paired with the sender the
 * receiver supplies, and SessionBase dispatches that event by its runtime type to the handler
 * registered for it. A message whose CreateEvent gives null has no handler; SessionBase treats a
 * SessionConnectedMessage as the one case it handles without an event.
 */
using Carbon.Network;
using Game.Common.Legacy;

namespace Systems.Online
{
    /// <summary>
    /// A message between the members of one session group. A session takes only those of its own
    /// group, and hands each to the handler of the event it becomes.
    /// </summary>
    public abstract class SessionMessage
    {
        public ulong GroupID { get; }

        protected SessionMessage(ulong groupID)
        {
            GroupID = groupID;
        }

        /// <summary>
        /// Null means no event to dispatch; SessionConnectedMessage keeps this behaviour.
        /// </summary>
        public virtual object CreateEvent(NetworkPlayerID sender)
        {
            return null;
        }
    }

    /// <summary>
    /// Sent by a member to the host once it has joined the group.
    /// </summary>
    public sealed class SessionConnectedMessage : SessionMessage
    {
        public SessionConnectedMessage(ulong groupID) : base(groupID)
        {
        }
    }

    public sealed class SessionPlayerAPMMessage : SessionMessage
    {
        public int PlayerAPM { get; }

        public SessionPlayerAPMMessage(int playerAPM, ulong groupID) : base(groupID)
        {
            PlayerAPM = playerAPM;
        }

        public override object CreateEvent(NetworkPlayerID sender)
        {
            // The player ID comes from the receiver's sender argument, not from the message, which
            // carries no player ID.
            return new SessionPlayerAPMEvent(sender, PlayerAPM);
        }
    }

    public sealed class SessionPlayerSurrenderVoteMessage : SessionMessage
    {
        public int TeamID { get; }
        public SurrenderState SurrenderState { get; }
        public bool UpdateData { get; }

        public SessionPlayerSurrenderVoteMessage(int teamID, SurrenderState surrenderState, bool updateData, ulong groupID) : base(groupID)
        {
            TeamID = teamID;
            SurrenderState = surrenderState;
            UpdateData = updateData;
        }

        public override object CreateEvent(NetworkPlayerID sender)
        {
            // TeamID is taken as the sender wrote it; it is not looked up from the sender's ID.
            return new SessionPlayerSurrenderVoteEvent(sender, TeamID, SurrenderState, UpdateData);
        }
    }

    public sealed class SessionPlayerAPMEvent
    {
        public NetworkPlayerID PlayerID { get; }
        public int PlayerAPM { get; }

        public SessionPlayerAPMEvent(NetworkPlayerID playerID, int playerAPM)
        {
            PlayerID = playerID;
            PlayerAPM = playerAPM;
        }
    }

    public sealed class SessionPlayerSurrenderVoteEvent
    {
        public NetworkPlayerID PlayerID { get; }
        public int TeamID { get; }
        public SurrenderState SurrenderState { get; }
        public bool UpdateData { get; }

        public SessionPlayerSurrenderVoteEvent(NetworkPlayerID playerID, int teamID, SurrenderState surrenderState, bool updateData)
        {
            PlayerID = playerID;
            TeamID = teamID;
            SurrenderState = surrenderState;
            UpdateData = updateData;
        }
    }
}
