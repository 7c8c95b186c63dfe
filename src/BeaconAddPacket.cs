/*
 * Carries one beacon's whole state in a protobuf contract. From copies every BeaconInfo field and
 * turns the BlockPos into a new BeaconPosRef. ToBeaconInfo copies the fields back into a fresh
 * BeaconInfo with a new BlockPos, so packet and info never share a position object.
 */
using ProtoBuf;

namespace Seamarks.Beacon;

/// <summary>
/// One beacon as sent to a client and as saved: every field of BeaconInfo, so that a beacon
/// round-trips whole.
/// </summary>
[ProtoContract]
public class BeaconAddPacket
{
    /// <summary>
    /// The tags 1 to 9 are what protobuf writes and reads. Renumbering one makes beacons already
    /// saved or sent decode into the wrong fields.
    /// </summary>
    [ProtoMember(1)]
    public BeaconPosRef Pos = null!;

    [ProtoMember(2)]
    public BeaconTier Tier;

    [ProtoMember(3)]
    public float FuelHoursAtIgnition;

    [ProtoMember(4)]
    public double IgnitedAtTotalHours;

    [ProtoMember(5)]
    public int PlateCount;

    [ProtoMember(6)]
    public PlateMetal PlateMetal;

    [ProtoMember(7)]
    public bool HasPrism;

    [ProtoMember(8)]
    public bool MechanicalActive;

    [ProtoMember(9)]
    public float HeadingRad;

    public static BeaconAddPacket From(BeaconInfo info) => new()
    {
        Pos = BeaconPosRef.From(info.Pos),
        Tier = info.Tier,
        FuelHoursAtIgnition = info.FuelHoursAtIgnition,
        IgnitedAtTotalHours = info.IgnitedAtTotalHours,
        PlateCount = info.PlateCount,
        PlateMetal = info.PlateMetal,
        HasPrism = info.HasPrism,
        MechanicalActive = info.MechanicalActive,
        HeadingRad = info.HeadingRad,
    };

    /// <summary>
    /// Pos must be set, by From or by deserialization, because it starts as null and is
    /// dereferenced here.
    /// </summary>
    public BeaconInfo ToBeaconInfo() => new()
    {
        Pos = this.Pos.ToBlockPos(),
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
