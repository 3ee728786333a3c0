using System;
using System.Net;
using System.Net.Sockets;
using Carbon.Core;
using Carbon.Network;

namespace Systems.Online.Common.Utility
{
	/// <summary>
	/// Builds a 64-bit ID. The high 32 bits are the last IPv4 address found, or 0 if there is none.
	/// The low 32 bits are a checksum of time, a random value and the user name.
	/// </summary>
	internal static class LocalPlayerIDGenerator
	{
		/// <summary>
		/// The runtime seeds this differently in each process, so instances started in the same
		/// second do not share a random sequence.
		/// </summary>
		private static readonly Random sRandom = new Random();
		private static readonly DateTime kEpochStart = new DateTime(2018, 1, 1, 0, 0, 0);

		public static NetworkPlayerID NewID()
		{
			var random = sRandom.Next();
			var timeStamp = (int)(DateTime.UtcNow - kEpochStart).TotalSeconds;
			var username = Environment.UserName;
			
			var idChecksum = new Checksum();
			idChecksum.Add(timeStamp);
			idChecksum.Add(random);
			idChecksum.Add(username.GetChecksum());

			UInt32 ip = 0;
			foreach (var address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
			{
				if (address.AddressFamily != AddressFamily.InterNetwork)
					continue;
	
				ip = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
			}
			return new NetworkPlayerID(((UInt64)ip << 32) | (UInt32)idChecksum.Sum);
		}
	}
}
