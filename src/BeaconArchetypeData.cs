using Vintagestory.API.Common;

namespace Seamarks.Beacon;

/// <summary>Per-tier stat and behaviour profile (Fire / Oil Lamp).</summary>
public readonly struct BeaconArchetypeData
{
    /// <summary>Game-hours of burn time per second of a combustible's burn duration.</summary>
    private const float FireFuelBurnHoursPerSecond = 0.03125f;

    /// <summary>Archetype tuning data, indexed by BeaconTier.</summary>
    public static readonly BeaconArchetypeData[] ByTier =
    {
        new BeaconArchetypeData
        {
            // VariantCode is matched against block variant codes by TierFromVariantCode; the array
            // order must follow the BeaconTier values.
            VariantCode = "fire",
            TowerHeightBonus = 4f,
            BaseIntensityRangeBonus = 300f,
            ColorR = 1.00f, ColorG = 0.55f, ColorB = 0.20f,
            BlipSize = 3f, BlipOffsetX = 1.0f, BlipOffsetY = 1.25f, BlipOffsetZ = 1.0f,
            FuelPathKeywords = [],   // fire tier burns held combustible items
            FuelHoursPerLitre = 0f,  // fire tier fuel value comes from BurnDuration
            MaxFuelHours = 24f,
            FuelBurnTimeMultiplier = 1f,
            AcceptsHeldItemFuel = true,
            SupportsPlates = false, MaxPlates = 0,
            PlateRangeBonusPerPlateByMetal = new float[3],
            SupportsPrism = false, PrismRangeBonus = 0f,
            SupportsDirectionalBeam = false, SupportsMechanicalRotation = false,
            PulsePeriodRealSeconds = 0f, PulseMinBrightness = 0f,
            FalloffStartFraction = 0.8f,
        },
        new BeaconArchetypeData
        {
            VariantCode = "oillamp",
            TowerHeightBonus = 10f,
            BaseIntensityRangeBonus = 700f,
            ColorR = 1.00f, ColorG = 0.90f, ColorB = 0.65f,
            BlipSize = 5f, BlipOffsetX = 0.5f, BlipOffsetY = 0.5f, BlipOffsetZ = 0.5f,
            FuelPathKeywords = ["oil"],
            FuelHoursPerLitre = 6f,
            MaxFuelHours = 24f,
            FuelBurnTimeMultiplier = 0f,
            AcceptsHeldItemFuel = false,
            SupportsPlates = true, MaxPlates = 4,
            PlateRangeBonusPerPlateByMetal = [110f, 150f, 250f],
            SupportsPrism = true, PrismRangeBonus = 500f,
            SupportsDirectionalBeam = true, SupportsMechanicalRotation = true,
            PulsePeriodRealSeconds = 10f, PulseMinBrightness = 0.15f,
            FalloffStartFraction = 0.8f,
        },
    };

    public required string VariantCode { get; init; }
    public required float TowerHeightBonus { get; init; }
    public required float BaseIntensityRangeBonus { get; init; }
    public required float ColorR { get; init; }
    public required float ColorG { get; init; }
    public required float ColorB { get; init; }
    public required float BlipSize { get; init; }
    public required float BlipOffsetX { get; init; }
    public required float BlipOffsetY { get; init; }
    public required float BlipOffsetZ { get; init; }
    public required string[] FuelPathKeywords { get; init; }
    public required float FuelHoursPerLitre { get; init; }
    public required float MaxFuelHours { get; init; }
    public required float FuelBurnTimeMultiplier { get; init; }
    public required bool AcceptsHeldItemFuel { get; init; }
    public required bool SupportsPlates { get; init; }
    public required int MaxPlates { get; init; }
    public required float[] PlateRangeBonusPerPlateByMetal { get; init; }
    public required bool SupportsPrism { get; init; }
    public required float PrismRangeBonus { get; init; }
    public required bool SupportsDirectionalBeam { get; init; }
    public required bool SupportsMechanicalRotation { get; init; }
    public required float PulsePeriodRealSeconds { get; init; }
    public required float PulseMinBrightness { get; init; }

    /// <summary>Fraction of each beam's range before the linear falloff begins (0.8 = falloff over the final 20%).</summary>
    public required float FalloffStartFraction { get; init; }

    /// <summary>Overrides a tier's server-tunable stats (range bonus, distance falloff and fuel burn
    /// values - see SeamarksConfig) in the shared ByTier array.</summary>
    public static void ApplyTuning(
        BeaconTier tier,
        float rangeBonus,
        float falloffStartFraction,
        float fuelHoursPerLitre,
        float maxFuelHours,
        float fuelBurnTimeMultiplier
    )
    {
        int i = (int)tier;
        // ByTier is a shared static array, so this replacement is seen by every later reader in
        // the same process. The struct is readonly, so the entry is rebuilt with a with-expression
        // rather than mutated.
        ByTier[i] = ByTier[i] with
        {
            BaseIntensityRangeBonus = rangeBonus,
            FalloffStartFraction = falloffStartFraction,
            FuelHoursPerLitre = fuelHoursPerLitre,
            MaxFuelHours = maxFuelHours,
            FuelBurnTimeMultiplier = fuelBurnTimeMultiplier,
        };
    }

    /// <summary>
    /// Returns the tier whose VariantCode equals the given code exactly.
    /// </summary>
    public static BeaconTier TierFromVariantCode(string variantCode)
    {
        for (int i = 0; i < ByTier.Length; i++)
        {
            if (ByTier[i].VariantCode == variantCode) return (BeaconTier)i;
        }
        // An unknown code falls back to Fire instead of failing.
        return BeaconTier.Fire;
    }

    /// <summary>Burn hours contributed by one combustible item: its CombustibleProps.BurnDuration
    /// scaled by the tier's burn time multiplier. Zero for items that don't burn.</summary>
    public float SolidFuelHours(ItemStack stack)
    {
        float burnDuration = stack?.Collectible?.CombustibleProps?.BurnDuration ?? 0f;
        if (burnDuration <= 0f) return 0f;
        // For example, a burn duration of 40 seconds gives 40 * 0.03125 = 1.25 game hours at a
        // multiplier of 1.
        return burnDuration * FireFuelBurnHoursPerSecond * FuelBurnTimeMultiplier;
    }

    /// <summary>
    /// Matching is by item code path, and a null stack, collectible or code gives false. With no
    /// keywords, as on the fire tier, nothing matches.
    /// </summary>
    public bool AcceptsFuel(ItemStack stack)
    {
        string? path = stack?.Collectible?.Code?.Path;
        if (path == null) return false;

        // Match any hyphen-separated segment starting with a keyword.
        foreach (string segment in path.Split('-'))
        {
            foreach (string keyword in FuelPathKeywords)
            {
                // "oil" matches any segment that starts with oil, such as "oilportion", compared
                // case-insensitively.
                if (segment.StartsWith(keyword, StringComparison.OrdinalIgnoreCase)) return true;
            }
        }
        return false;
    }

    /// <summary>Range addition granted by the given number of plates of the given metal, growing
    /// with the square root of the plate count.</summary>
    public float PlateRangeBonus(PlateMetal metal, int plateCount)
    {
        if (!SupportsPlates || plateCount <= 0) return 0f;
        // For example, four plates of the 250 metal give 250 * sqrt(4) = 500.
        return PlateRangeBonusPerPlateByMetal[(int)metal] * MathF.Sqrt(plateCount);
    }
}
