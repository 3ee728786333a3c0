/*
 * Protobuf envelope for matchmaking traffic: Id has one value for each of the two payload fields,
 * and TransactionID is a Guid carried with them.
 */
using Carbon.Online.MatchMaking;
using ProtoBuf;
using System;

namespace Systems.Online.Common.Messages.Matchmaking
{
	[ProtoContract]
	public struct MatchmakingMessage
	{
		public enum MessageId
		{
			Discovery,
			Reservation
		}

		[ProtoMember(1)]
		public MessageId				Id;

		[ProtoMember(2)]
		public Guid						TransactionID;

		[ProtoMember(3)]
		public DiscoveryMessage			Discovery;
		[ProtoMember(4)]
		public ReservationMessage		Reservation;
	}
}
