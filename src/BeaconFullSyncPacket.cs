/*
 * Protobuf list of beacon add packets, used for full sync and the save.
 */
using ProtoBuf;

namespace Seamarks.Beacon;

[ProtoContract]
public class BeaconFullSyncPacket
{
    [ProtoMember(1)]
    public BeaconAddPacket[] Beacons = System.Array.Empty<BeaconAddPacket>();
}
