/*
 * Protobuf contracts for lobby discovery. A DiscoveryMessage can hold a search request, which
 * names title, build and playlist, and a search response, which describes one lobby: slots, map,
 * automatch state, host player and free-form key/value pairs. Both nested classes format their
 * fields into multi-line text through a pooled string builder for logging.
 */
using System.Collections.Generic;
using ProtoBuf;
using Carbon.Core;
using Carbon.Online.MatchMaking;

namespace Systems.Online.Common.Messages.Matchmaking
{
    [ProtoContract]
    public class DiscoveryMessage
    {
        [ProtoContract]
        public class SearchRequest
        {
            [ProtoMember(1)]
            public int          Title;
            [ProtoMember(2)]
            public int          Build;
            [ProtoMember(3)]
            public string       Playlist;
            
            public override string ToString()
            {
                // The builder comes from a reservation that the using block disposes, and
                // sb.ToString() runs before that disposal, so the returned text is complete.
                using(var tmp = StringBuilderPool.Reserve())
                {
                    var sb = tmp.Value;
                    sb.AppendFormat("Title: {0}", Title);
                    sb.AppendFormat("\nPlaylistId: {0}", Playlist);
                    sb.AppendFormat("\nBuild: {0}", Build);
                    return sb.ToString();
                }
            }
        }

        [ProtoContract]
        public class SearchResponse
        {
            /// <summary>
            /// The constructor creates this dictionary. The KeyValues setter only refills it and
            /// never replaces it, so the reference stays the same for the life of the object.
            /// </summary>
            protected Dictionary<string, string>        mKeyValues;

            [ProtoMember(1)]
            public string                               Id;
            [ProtoMember(2)]
            public string                               Name;
            [ProtoMember(3)]
            public int                                  Build;
            [ProtoMember(4)]
            public string                               Playlist;
            [ProtoMember(5)]
            public int                                  SlotsActive;
            [ProtoMember(6)]
            public int                                  SlotsMaximum;
            /// <summary>
            /// Protobuf identifies members by tag number, not by declaration order. These tags may
            /// appear out of order, but changing a number breaks reading data written with the old
            /// one.
            /// </summary>
            [ProtoMember(14)]
            public MatchType                            MatchType;
            [ProtoMember(10)]
            public string                               SelectedMapID;
            [ProtoMember(11)]
            public AutomatchState                       AutomatchState;

            [ProtoMember(13)]
            public ulong                                HostPlayerID;
            [ProtoMember(15)]
            public string                               HostPlayerName;

            /// <summary>
            /// OverwriteList makes deserialization replace the contents rather than append. The
            /// setter copies the pairs into the existing dictionary, and duplicate keys keep the
            /// last value; handed that dictionary itself, as the deserializer does once it has
            /// filled it, the setter leaves it as it is.
            /// </summary>
            [ProtoMember(12, OverwriteList = true)]
            public IEnumerable<KeyValuePair<string, string>> KeyValues
            {
                get
                {
                    return mKeyValues;
                }
                set
                {
                    // The identity check matters: if the same dictionary were passed in, Clear
                    // would empty it before the loop read it, and every pair would be lost.
                    if(mKeyValues != null && value != mKeyValues)
                    {
                        mKeyValues.Clear();

                        foreach(var pair in value)
                        {
                            mKeyValues[pair.Key] = pair.Value;
                        }
                    }
                }
            }

            public SearchResponse()
            {
                mKeyValues = new Dictionary<string, string>();
            }

            public override string ToString()
            {
                using(var tmp = StringBuilderPool.Reserve())
                {
                    var sb = tmp.Value;
                    sb.AppendFormat("Name: {0}", Name);
                    sb.AppendFormat("\nPlaylistId: {0}", Playlist);
                    sb.AppendFormat("\nBuild: {0}", Build);
                    sb.AppendFormat("\nSlotsActive: {0}", SlotsActive);
                    sb.AppendFormat("\nSlotsMaximum: {0}", SlotsMaximum);
                    sb.AppendFormat("\nSelectedMapID: {0}", SelectedMapID);
                    sb.AppendFormat("\nHostPlayerID: {0}", HostPlayerID);
                    sb.AppendFormat("\nHostPlayerName: {0}", HostPlayerName);
                    // Instances built by the constructor always have a dictionary here, so the
                    // "KeyValues" heading is written even when there are no pairs.
                    if (KeyValues != null)
                    {
                        sb.Append("\nKeyValues:\n");
                        foreach (var pair in KeyValues)
                        {
                            sb.AppendFormat("{0} : {1}", pair.Key, pair.Value);
                        }
                    }
                    return sb.ToString();
                }
            }
        }

        /// <summary>
        /// Request and Response are separate optional members, so one message can carry either one
        /// or both.
        /// </summary>
        [ProtoMember(1)]
        public SearchRequest        Request;
        [ProtoMember(2)]
        public SearchResponse       Response;
    }
}
