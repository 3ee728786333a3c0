/*
 * Protobuf contract pairing a reservation request, whose peer list is replaced rather than
 * appended to on deserialization, with a response naming a host string.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Systems.Online.Common.Messages.Matchmaking
{
	[ProtoContract]
	public struct ReservationMessage
	{
		[ProtoContract]
		public	struct ReservationRequest
		{
			[ProtoMember(1, OverwriteList = true)]
			public List<string>		Peers;
		}

		[ProtoContract]
		public	struct ReservationResponse
		{
			[ProtoMember(1)]
			public string		Host;
		}

		[ProtoMember(1)]
		public ReservationRequest	Request;

		[ProtoMember(2)]
		public ReservationResponse	Response;
	}
}
