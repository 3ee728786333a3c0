/*
 * Protobuf contracts for an identity exchange. The envelope holds a request with a local identity
 * and a byte claim, and a response with a host, a port and a public identity.
 */
using ProtoBuf;

namespace Systems.Online.Common.Messages.Identity
{
	[ProtoContract]
	public struct IdentityMessage
	{
		[ProtoMember(1)]
		public IdentityRequest				Request;
		[ProtoMember(2)]
		public IdentityResponse				Response;
	}

	[ProtoContract]
	public struct IdentityRequest
	{
		[ProtoMember(1)]
		public string						LocalIdentity;

		[ProtoMember(2)]
		public byte[]						IdentityClaim;
	}

	[ProtoContract]
	public struct IdentityResponse
	{
		[ProtoMember(1)]
		public string						Host;

		[ProtoMember(2)]
		public int							Port;

		[ProtoMember(3)]
		public string						PublicIdentity;
	}
}
