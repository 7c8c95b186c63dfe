namespace Seamarks.Beacon;

using System.Linq;
using ProtoBuf;

// Keys match BeaconTier ordinals (Fire=0, OilLamp=1). Sent on every
// (re)join, same as BeaconFullSyncPacket.
[ProtoContract]
public class BeaconTuningPacket
{
    [ProtoMember(1)]
    public float[] RangeBonusByTier = System.Array.Empty<float>();

    [ProtoMember(2)]
    public float[] FalloffStartFractionByTier = System.Array.Empty<float>();

    /// <summary>
    /// Built from the archetype table, so arrays are indexed by tier ordinal and have one entry per
    /// tier.
    /// </summary>
    public static BeaconTuningPacket FromCurrent() => new()
    {
        RangeBonusByTier = BeaconArchetypeData.ByTier.Select(a => a.BaseIntensityRangeBonus).ToArray(),
        FalloffStartFractionByTier = BeaconArchetypeData.ByTier.Select(a => a.FalloffStartFraction).ToArray(),
    };

    // Called client-side on receipt. Fuel fields are kept as-is (tuning is
    // intensity-only).
    public void ApplyToArchetypes()
    {
        // Indexes the received arrays by the local tier count; a packet with shorter arrays throws
        // here.
        for (int i = 0; i < BeaconArchetypeData.ByTier.Length; i++)
        {
            var existing = BeaconArchetypeData.ByTier[i];
            // Only range bonus and falloff come from the server; the fuel values are re-passed
            // from the local archetype so they stay unchanged.
            BeaconArchetypeData.ApplyTuning(
                (BeaconTier)i,
                this.RangeBonusByTier[i],
                this.FalloffStartFractionByTier[i],
                existing.FuelHoursPerLitre,
                existing.MaxFuelHours,
                existing.FuelBurnTimeMultiplier);
        }
    }
}
