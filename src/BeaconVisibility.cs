using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Seamarks.Beacon;

/// <summary>
/// Beacon visibility formula, shared by server, client beam rendering and the map blip.
/// </summary>
public static class BeaconVisibility
{
    public const float RangeConstant = 6f;

    /// <summary>Half-width of the directional beam's bright zone, as an angle from the head axis.</summary>
    private const float DirectionalBeamHalfAngleRad = MathF.PI / 4f;

    /// <summary>Fraction of the beam's length, measured from its base, that stays at full brightness
    /// before the distance-falloff taper begins.</summary>
    private const float DirectionalBeamFullBrightFraction = 0.78f;

    /// <summary>Distance within which the close-range beam factor applies.</summary>
    public const float CloseRangeBlocks = 20f;

    /// <summary>Close-range factor held up to CloseRangeFullFraction of CloseRangeBlocks.</summary>
    private const float CloseRangeMinBeamFactor = 0.3f;

    /// <summary>Fraction of CloseRangeBlocks up to which the close-range factor stays at its full
    /// value before tapering - see CloseRangeBeamFactor.</summary>
    private const float CloseRangeFullFraction = 0.8f;

    /// <summary>Max reachable range for a beacon with the given effective light height
    /// (tower + intensity bonus) and an observer at the given height.</summary>
    public static float MaxRange(float lightHeightAboveSeaLevel, float observerHeightAboveSeaLevel, float intensityRangeBonus)
    {
        // Heights below sea level are clamped to zero so that Sqrt never gets a negative number.
        float lightTerm = MathF.Max(0f, lightHeightAboveSeaLevel);
        float observerTerm = MathF.Max(0f, observerHeightAboveSeaLevel);
        // For example, light 16 and observer 4 give 6 * (4 + 2) = 36 blocks, plus the intensity
        // bonus.
        return RangeConstant * (MathF.Sqrt(lightTerm) + MathF.Sqrt(observerTerm)) + intensityRangeBonus;
    }

    /// <summary>Max reachable range of the given beacon: its light height is its Y above sea level plus
    /// its tier's tower bonus, and its intensity bonus that of IntensityRangeBonus.</summary>
    public static float MaxRange(BeaconInfo info, int seaLevel, float observerHeightAboveSeaLevel)
    {
        var archetype = BeaconArchetypeData.ByTier[(int)info.Tier];
        return MaxRange(info.Pos.Y - seaLevel + archetype.TowerHeightBonus, observerHeightAboveSeaLevel, IntensityRangeBonus(info));
    }

    /// <summary>The tier's base bonus, plus its plates' bonus, plus the prism's where the tier takes one.
    /// This is also the length of a fixed prism's beam.</summary>
    private static float IntensityRangeBonus(BeaconInfo info)
    {
        var archetype = BeaconArchetypeData.ByTier[(int)info.Tier];
        return archetype.BaseIntensityRangeBonus
            + archetype.PlateRangeBonus(info.PlateMetal, info.PlateCount)
            + (info.HasPrism && archetype.SupportsPrism ? archetype.PrismRangeBonus : 0f);
    }

    /// <summary>How much of the beacon's light reaches the given eye: 1 for a beacon that lights all
    /// around (no directional beam, no prism, or a turning prism). A fixed prism beams along HeadingRad
    /// (the yaw of EntityPos.GetViewVector): within DirectionalBeamHalfAngleRad of it the factor is 1 up
    /// to DirectionalBeamFullBrightFraction of the beam's length, then falls linearly to 0 at that
    /// length; outside the beam it is 0. It never falls below CloseRangeBeamFactor.</summary>
    public static float DirectionalBeamFactor(BeaconInfo info, Vec3d eyePos)
    {
        var archetype = BeaconArchetypeData.ByTier[(int)info.Tier];
        if (!archetype.SupportsDirectionalBeam || !info.HasPrism || info.MechanicalActive) return 1f;

        double dx = eyePos.X - (info.Pos.X + 0.5);
        double dy = eyePos.Y - (info.Pos.Y + 0.5);
        double dz = eyePos.Z - (info.Pos.Z + 0.5);
        double distance = Math.Sqrt(dx * dx + dy * dy + dz * dz);
        double horizontal = Math.Sqrt(dx * dx + dz * dz);

        float beam = 0f;
        Vec3f heading = EntityPos.GetViewVector(0f, info.HeadingRad);
        if (horizontal > 1e-6 && (heading.X * dx + heading.Z * dz) / horizontal >= MathF.Cos(DirectionalBeamHalfAngleRad))
        {
            float length = IntensityRangeBonus(info);
            float fullBright = length * DirectionalBeamFullBrightFraction;
            beam = distance <= fullBright ? 1f : (float)Math.Clamp(1 - (distance - fullBright) / (length - fullBright), 0, 1);
        }
        return MathF.Max(beam, CloseRangeBeamFactor(distance));
    }

    /// <summary>Close-range beam factor for the given distance: CloseRangeMinBeamFactor up to
    /// CloseRangeFullFraction of CloseRangeBlocks, then smoothly tapering to zero at CloseRangeBlocks,
    /// and zero at or beyond it.</summary>
    public static float CloseRangeBeamFactor(double dist)
    {
        if (dist >= CloseRangeBlocks) return 0f;

        // 20 * 0.8 = 16 blocks at the full factor of 0.3.
        float fullThreshold = CloseRangeBlocks * CloseRangeFullFraction;
        if (dist <= fullThreshold) return CloseRangeMinBeamFactor;

        // x runs from 0 at 16 blocks to 1 at 20. At 18 blocks, x = 0.5 and the factor is 0.3 *
        // SmoothStep(0.5).
        float x = (float)((dist - fullThreshold) / (CloseRangeBlocks - fullThreshold));
        return CloseRangeMinBeamFactor * GameMath.SmoothStep(1f - x);
    }
}
