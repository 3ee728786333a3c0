/*
 * Protobuf contract for player-group events. EventType chooses one of five kinds, and each kind
 * has its own nested payload class in a separate field, next to group, source and target player
 * IDs.
 */
using ProtoBuf;

namespace Systems.Online.Common.Messages.PlayerGroups
{
	[ProtoContract]
	public class PlayerGroupMessage
	{
		[ProtoContract]
		public class CreationEventData
		{
			[ProtoMember(1)]
			public bool				Success;
			[ProtoMember(2)]
			public int				MaxPlayers;
			[ProtoMember(3)]
			public ulong			GroupID;
		}

		[ProtoContract]
		public class JoinEventData
		{
			[ProtoMember(1)]
			public bool				Success;
			[ProtoMember(2)]
			public ulong[]			CurrentMembers;
		}

		[ProtoContract]
		public class LeaveEventData
		{
			[ProtoMember(1)]
			public bool				Success;
		}

		[ProtoContract]
		public class DataChangedEventData
		{
			[ProtoMember(1)]
			public string			Key;
			[ProtoMember(2)]
			public byte[]			Value;
		}

		[ProtoContract]
		public class MessageEventData
		{
			[ProtoMember(1)]
			public ulong			RecipiantPlayerID;
			[ProtoMember(2)]
			public byte[]			Message;
		}

		/// <summary>
		/// Protobuf stores enums as their numeric values, so reordering or inserting members
		/// changes the meaning of data that was already serialized.
		/// </summary>
		public enum GroupEvent
		{
			Create,
			Join,
			Leave,
			DataChanged,
			Message,
		}

		[ProtoMember(1)]
		public GroupEvent			EventType;
		
		[ProtoMember(2)]
		public ulong				GroupID;
		[ProtoMember(3)]
		public ulong				SourcePlayerID;
		[ProtoMember(4)]
		public ulong				TargetPlayerID;

		[ProtoMember(5)]
		public CreationEventData	CreateEvent;
		[ProtoMember(6)]
		public JoinEventData		JoinEvent;

		[ProtoMember(7)]
		public LeaveEventData		LeaveEvent;

		/// <summary>
		/// Unlike the other payloads this one is an array, so a single message can carry several
		/// key/value changes.
		/// </summary>
		[ProtoMember(8)]
		public DataChangedEventData[]	DataChangedEvent;

		[ProtoMember(9)]
		public MessageEventData		MessageEvent;
	}
}
