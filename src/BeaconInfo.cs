using Vintagestory.API.MathTools;

namespace Seamarks.Beacon;

/// <summary>Runtime snapshot of a beacon's lit/unlit state and per-tier burn-time fields.</summary>
public sealed class BeaconInfo
{
    public required BlockPos Pos { get; init; }

    /// <summary>How long, in game hours, the fuel loaded at ignition lasts.</summary>
    public float FuelHoursAtIgnition { get; set; }

    /// <summary>World total hours at ignition - -1 while unlit.</summary>
    public double IgnitedAtTotalHours { get; set; } = -1;

    public BeaconTier Tier { get; set; }

    public bool IsBurning(double nowTotalHours)
    {
        // Burning requires ignition and less elapsed time than the fuel loaded. With zero fuel it
        // is never burning.
        return IgnitedAtTotalHours >= 0
            && (nowTotalHours - IgnitedAtTotalHours) < FuelHoursAtIgnition;
    }

    public int PlateCount { get; set; }
    public PlateMetal PlateMetal { get; set; }
    public bool HasPrism { get; set; }
    public bool MechanicalActive { get; set; }
    public float HeadingRad { get; set; }
}
