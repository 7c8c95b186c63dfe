/*
 * Carries a block position as three protobuf ints; From and ToBlockPos copy the coordinates
 * between it and a new BlockPos.
 */
using ProtoBuf;
using Vintagestory.API.MathTools;

namespace Seamarks.Beacon;

/// <summary>A beacon's block position on the wire.</summary>
[ProtoContract]
public class BeaconPosRef
{
    [ProtoMember(1)]
    public int X;

    [ProtoMember(2)]
    public int Y;

    [ProtoMember(3)]
    public int Z;

    public static BeaconPosRef From(BlockPos pos) => new() { X = pos.X, Y = pos.Y, Z = pos.Z };

    public BlockPos ToBlockPos() => new(this.X, this.Y, this.Z);
}
