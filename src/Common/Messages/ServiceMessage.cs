/*
 * Top-level protobuf envelope for every service message: the header's MsgType pairs with one of
 * the four payload fields, and Recipient and Source hold 64-bit player IDs.
 */
using ProtoBuf;
using System;
using Systems.Online.Common.Messages.DataPacket;
using Systems.Online.Common.Messages.Identity;
using Systems.Online.Common.Messages.Matchmaking;
using Systems.Online.Common.Messages.PlayerGroups;

namespace Systems.Online.Common.Messages
{
	[ProtoContract]
	public struct ServiceMessage
	{
		public enum MessageType
		{
			/// <summary>
			/// Invalid has the value zero, so a header whose MsgType was never set reads as
			/// Invalid.
			/// </summary>
			Invalid,
			Identity,
			Matchmaking,
			DataPacket,
			PlayerGroups,
		}

		[ProtoContract]
		public struct MessageHeader
		{
			[ProtoMember(1)]
			public MessageType		MsgType;

			/// If ! null then directed to a specific player
			[ProtoMember(2)]
			public UInt64			Recipient;

			/// populated by host when relayed to client
			[ProtoMember(3)]
			public UInt64			Source;
		}

		[ProtoMember(1)]
		public MessageHeader				Header;

		[ProtoMember(2)]
		public IdentityMessage				IdentityMsg;

		[ProtoMember(3)]
		public MatchmakingMessage			MatchmakingMsg;

		[ProtoMember(4)]
		public DataPacketMessage			PacketMsg;

		[ProtoMember(5)]
		public PlayerGroupMessage			GroupMsg;
	}
}
