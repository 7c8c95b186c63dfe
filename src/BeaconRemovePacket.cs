using ProtoBuf;

namespace Seamarks.Beacon;

/// <summary>Beacons that a client is to forget: removed, or no longer visible to its player.</summary>
[ProtoContract]
public class BeaconRemovePacket
{
    [ProtoMember(1)]
    public BeaconPosRef[] Positions = System.Array.Empty<BeaconPosRef>();
}
