namespace Game.Common.Legacy
{
    /// <summary>
    /// A player's vote, or a team's tally, in a surrender vote.
    /// </summary>
    public enum SurrenderState
    {
        kNone,
        kSurrenderVote,
        kSurrenderVoting,
        kSurrenderDeclined,
        kSurrenderVoteSucc,
        kSurrenderVoteFailure
    }
}
