using ProtoBuf;
using Vintagestory.API.MathTools;

namespace Seamarks.Beacon;

/// <summary>
/// One beacon as sent to a client and as saved: every field of BeaconInfo, so that a beacon
/// round-trips whole.
/// </summary>
[ProtoContract]
public class BeaconAddPacket
{
    [ProtoMember(1)]
    public int X;

    [ProtoMember(2)]
    public int Y;

    [ProtoMember(3)]
    public int Z;

    [ProtoMember(4)]
    public BeaconTier Tier;

    [ProtoMember(5)]
    public float FuelHoursAtIgnition;

    [ProtoMember(6)]
    public double IgnitedAtTotalHours;

    [ProtoMember(7)]
    public int PlateCount;

    [ProtoMember(8)]
    public PlateMetal PlateMetal;

    [ProtoMember(9)]
    public bool HasPrism;

    [ProtoMember(10)]
    public bool MechanicalActive;

    [ProtoMember(11)]
    public float HeadingRad;

    public static BeaconAddPacket From(BeaconInfo info) => new()
    {
        X = info.Pos.X,
        Y = info.Pos.Y,
        Z = info.Pos.Z,
        Tier = info.Tier,
        FuelHoursAtIgnition = info.FuelHoursAtIgnition,
        IgnitedAtTotalHours = info.IgnitedAtTotalHours,
        PlateCount = info.PlateCount,
        PlateMetal = info.PlateMetal,
        HasPrism = info.HasPrism,
        MechanicalActive = info.MechanicalActive,
        HeadingRad = info.HeadingRad,
    };

    public BeaconInfo ToBeaconInfo() => new()
    {
        Pos = new BlockPos(this.X, this.Y, this.Z),
        Tier = this.Tier,
        FuelHoursAtIgnition = this.FuelHoursAtIgnition,
        IgnitedAtTotalHours = this.IgnitedAtTotalHours,
        PlateCount = this.PlateCount,
        PlateMetal = this.PlateMetal,
        HasPrism = this.HasPrism,
        MechanicalActive = this.MechanicalActive,
        HeadingRad = this.HeadingRad,
    };
}
