// Stand-in for the game engine's online interfaces (Carbon.Online and its matchmaking, inventory,
// market and statistics parts): the types that Systems.Online implements and reads.
using System;

namespace Carbon.Online
{
    public enum RequestStatus
    {
        Unstarted,
        Started,
        Completed,
        Cancelled
    }

    public enum ErrorReason
    {
        TimeOut,
        NoPermitError,
        Cancelled
    }

    public delegate void RequestStatusChanged(IRequest request, RequestStatus status);

    public interface IRequestError
    {
        ErrorReason Reason { get; }
        int ErrorCode { get; }
        Exception Exception { get; }
        string Message { get; }
    }

    public interface IRequest
    {
        event RequestStatusChanged StateChanged;
        RequestStatus Status { get; }
        IRequestError Error { get; }
        bool Execute();
        bool Terminate();
    }

    public interface IRequest<TResult> : IRequest
    {
        TResult Result { get; }
    }
}

namespace Carbon.Online.MatchMaking
{
    public enum MatchType
    {
    }

    public enum AutomatchState
    {
        searching,
        filling,
        waitingForAllyFilling,
        waitingForAllyPlaying
    }

    public struct AutomatchTeamInfo
    {
        public static readonly AutomatchTeamInfo kEmptyTeamInfo = new AutomatchTeamInfo { TeamID = -1 };

        public int TeamID;
        public int PlayerCount;
        public int MMR;
    }

    public interface IAutomatchLobby
    {
        int SlotsActive { get; }
        string Playlist { get; }
        int TeamCount { get; }
        int LocalTeamID { get; }
        int MaxTeamSize { get; }
        int NumEmptyTeams { get; }
        int NumTeamsOccupied { get; }
        AutomatchState AutomatchState { get; }
        AutomatchTeamInfo[] TeamInfo { get; }
    }

    public class AutomatchLobby : IAutomatchLobby
    {
        public int SlotsActive { get; set; }
        public string Playlist { get; set; }
        public int TeamCount { get; set; }
        public int LocalTeamID { get; set; }
        public int MaxTeamSize { get; set; }
        public int NumEmptyTeams { get; set; }
        public int NumTeamsOccupied { get; set; }
        public AutomatchState AutomatchState { get; set; }
        public AutomatchTeamInfo[] TeamInfo { get; set; }
    }
}

namespace Carbon.Online.Market
{
    public struct MarketCatalogItemID
    {
    }
}

namespace Carbon.Online.Inventory
{
    public enum InventoryRequestStatus
    {
    }

    public enum InventoryUpdateType
    {
    }

    public interface IProfileInventoryUpdate
    {
        InventoryRequestStatus Status { get; }
        Carbon.Online.Market.MarketCatalogItemID ItemID { get; }
        string AttributeID { get; }
        InventoryUpdateType UpdateType { get; }
        int Delta { get; }
    }
}

namespace Carbon.Online.Statistics
{
    public enum StatisticUsageType
    {
        kUnknown
    }

    public enum StatisticValueType
    {
        kInteger
    }

    public interface IStatistic
    {
        string Id { get; }
        StatisticUsageType Usage { get; }
        StatisticValueType ValueType { get; }
    }

    public interface IIntegerStatistic : IStatistic
    {
        int Value { get; }
    }

    public interface IPlayerStatistics
    {
        System.Collections.Generic.IEnumerable<IStatistic> Statistics { get; }
    }
}
