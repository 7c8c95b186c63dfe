using ProtoBuf;

namespace Seamarks.Beacon;

/// <summary>Client to server: whether the player now gazes into a lit oil lamp.</summary>
[ProtoContract]
public class BeaconGazeStatePacket
{
    [ProtoMember(1)]
    public bool Gazing;
}
