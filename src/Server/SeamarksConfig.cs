/*
 * Holds tuning values with defaults for each tier and pushes them into the shared archetype table.
 * ApplyToArchetypes clamps negative values to zero and falloff fractions into 0 to 0.99. The two
 * tiers use different fuel models. Fire burns for a fixed number of hours scaled by a multiplier,
 * with no per-litre fuel, while the oil lamp's maximum hours come from litres times hours per
 * litre.
 */
namespace Seamarks.Beacon.Server;

using System;

// JSON keys match the C# member names verbatim, so keys here must stay PascalCase.
public class SeamarksConfig
{
    public const string FileName = "seamarksbeacons.json";

    public class TierTuning
    {
        public float RangeBonus;
        public float FalloffStartFraction;
        public float FuelHoursPerLitre;
        public float MaxFuelLitres;
        public float FuelBurnTimeMultiplier;
        public float MaxFuelHours;
    }

    /// <summary>
    /// FuelHoursPerLitre and MaxFuelLitres are left at zero here, and ApplyToArchetypes ignores
    /// them for Fire.
    /// </summary>
    public TierTuning Fire = new()
    {
        RangeBonus = 300f,
        FalloffStartFraction = 0.8f,
        FuelBurnTimeMultiplier = 1f,
        MaxFuelHours = 24f,
    };

    /// <summary>
    /// For the oil lamp, MaxFuelHours and FuelBurnTimeMultiplier are ignored. Maximum hours are
    /// derived from the litre fields instead.
    /// </summary>
    public TierTuning OilLamp = new()
    {
        RangeBonus = 700f,
        FalloffStartFraction = 0.8f,
        FuelHoursPerLitre = 6f,
        MaxFuelLitres = 4f,
    };

    // Applies the held values to BeaconArchetypeData.
    public void ApplyToArchetypes()
    {
        // The 0.99 cap keeps a falloff band of nonzero width before the maximum range.
        BeaconArchetypeData.ApplyTuning(
            BeaconTier.Fire,
            rangeBonus: MathF.Max(0f, this.Fire.RangeBonus),
            falloffStartFraction: Math.Clamp(this.Fire.FalloffStartFraction, 0f, 0.99f),
            fuelHoursPerLitre: 0f,
            maxFuelHours: MathF.Max(0f, this.Fire.MaxFuelHours),
            fuelBurnTimeMultiplier: MathF.Max(0f, this.Fire.FuelBurnTimeMultiplier));

        // With the defaults, 6 hours per litre times 4 litres gives 24 maximum fuel hours.
        var fuelHoursPerLitre = MathF.Max(0f, this.OilLamp.FuelHoursPerLitre);
        var maxFuelLitres = MathF.Max(0f, this.OilLamp.MaxFuelLitres);
        BeaconArchetypeData.ApplyTuning(
            BeaconTier.OilLamp,
            rangeBonus: MathF.Max(0f, this.OilLamp.RangeBonus),
            falloffStartFraction: Math.Clamp(this.OilLamp.FalloffStartFraction, 0f, 0.99f),
            fuelHoursPerLitre: fuelHoursPerLitre,
            maxFuelHours: maxFuelLitres * fuelHoursPerLitre,
            fuelBurnTimeMultiplier: 0f);
    }
}
