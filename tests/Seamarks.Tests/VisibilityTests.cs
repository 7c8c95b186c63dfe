/*
 * Checks which beacons the server sends each player as they move, how the client draws lit
 * beacons, the shader load, the glare animation, and the range and beam formulas. Session tests
 * read the host's printed lines; the formula tests call BeaconVisibility directly after resetting
 * the static archetype data to defaults.
 */
namespace Seamarks.Tests;

using System.Text.RegularExpressions;
using Seamarks.Beacon;
using Seamarks.Beacon.Server;
using Vintagestory.API.MathTools;
using Xunit;

public class VisibilityTests
{
    /// <summary>
    /// The lamp is given 12 hours of oil and lit, with the player 10 blocks away.
    /// </summary>
    private static readonly string[] LitLampAtOrigin =
        ["join bob 0 64 10", "place beacon-oillamp 0 64 0", "hold oil 2", "use 0 64 0", "use 0 64 0", "hold firestarter", "use 0 64 0"];

    [Fact]
    public void TheServerSendsEachPlayerTheBeaconsInRangeAsItMoves()
    {
        using var session = new Session();
        Assert.Contains("BeaconAddPacket", session.Run(LitLampAtOrigin));

        // The server reacts only after waiting, once the player stands 1000 out.
        Assert.Contains("BeaconRemovePacket", session.Run("move 0 64 1000", "wait 2"));
        // The player ends back out of range, so the brief visit sends nothing.
        Assert.DoesNotContain("Packet", session.Run("move 0 64 20", "move 0 64 990", "wait 4"));
        Assert.Contains("BeaconAddPacket", session.Run("move 0 64 20", "wait 2"));
        session.Run("move 0 64 2000", "wait 2");
        // A beacon lit while the player is far away is not sent.
        Assert.DoesNotContain("Packet", session.Run("place beacon-oillamp 0 64 1", "hold oil", "use 0 64 1", "hold firestarter", "use 0 64 1"));
        // After the restart, the full sync brings the client both lamps.
        Assert.Contains("BeaconFullSyncPacket", session.Run("move 0 64 20", "restart"));
        Assert.Equal(2, session.Host.ClientMod.Client!.Registry.All.Count);
    }

    [Fact]
    public void EachLitBeaconIsDrawnInItsColourFadingNearTheEndOfRangeAndPulsingWhileTurning()
    {
        using var session = new Session();
        session.Run(LitLampAtOrigin);
        // The fire is fuelled but not lit, so each render counts only the lamp.
        session.Run("place beacon-fire 8 64 0", "hold stick 1 40", "use 8 64 0");
        float Brightness(params string[] lines)
        {
            var drawn = session.Run([.. lines, "render"]);
            Assert.Contains("1 blip(s) drawn", drawn);
            // Renders after the given lines and parses the blip brightness from the output.
            return float.Parse(Regex.Match(drawn, "brightness=([0-9.]+)").Groups[1].Value);
        }

        Assert.Contains("blipColor=1 0.9 0.65 blipSize=5 brightness=1", session.Run("render"));
        // At 680 out, the lamp is near the end of its range and dims.
        Assert.InRange(Brightness("move 0 64 680", "wait 2"), 0.01f, 0.9f);
        var turning = Brightness("move 0 64 10", "wait 2", "look 0 64 0", "/seamarksmech", "wait 2");
        // While mechanical rotation is on, brightness changes from one moment to the next.
        Assert.NotEqual(turning, Brightness("wait 3"));
        // After 30 more hours, the 12 hours of oil are gone and nothing is drawn.
        Assert.Contains("0 blip(s) drawn", session.Run("hours 30", "render"));
    }

    [Fact]
    public void TheShaderFailsToLoadWhereAFileIsMissing()
    {
        using var whole = new Session();
        Assert.True(whole.Host.Client.Event.TriggerReloadShader());

        var assets = Directory.CreateTempSubdirectory("assets").FullName;
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "assets"), "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(assets, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "assets"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            // Copies every asset except beacon.fsh.
            if (!copy.EndsWith("beacon.fsh")) File.Copy(file, copy);
        }
        using var broken = new Session(assetsFolder: assets);
        Assert.False(broken.Host.Client.Event.TriggerReloadShader());
    }

    [Fact]
    public void LookingIntoALitLampWithinReachPlaysTheEyeShieldOnBothSides()
    {
        using var session = new Session();
        // The gaze report names the lamp tier even before any lamp exists.
        Assert.StartsWith("No OilLamp beacon known", session.Run("join bob 0 64 0", ".seamarksgaze").Split("ok: ")[1]);
        session.Run("place beacon-oillamp 0 64 5", "hold oil", "use 0 64 5", "look 0 64 5");
        Assert.DoesNotContain("animation", session.Run("wait 1"));

        var started = session.Run("hold firestarter", "use 0 64 5", "wait 0.1");
        Assert.Contains("client bob: animation started: seamarks-lampglare", started);
        Assert.Contains("server bob: animation started: seamarks-lampglare", started);
        Assert.DoesNotContain("stopped", session.Run("look 0 64 -5", "wait 0.2"));
        // The server stops the glare only after 0.3 total of looking away, not after 0.2.
        Assert.Contains("server bob: animation stopped", session.Run("wait 0.1"));

        // Two stones between the player and the lamp block line of sight while the player stays in
        // the beam.
        session.Run("place stone 0 64 2", "place stone 0 65 2", "look 0 64 5");
        Assert.DoesNotContain("animation", session.Run("wait 1"));
        Assert.Contains("inBeam=True, lineOfSight=False", session.Run(".seamarksgaze"));
    }

    [Fact]
    public void MaxRangeAddsTowerPlatesAndPrismWhereTheTierTakesThem()
    {
        // Resets the static archetypes to the config defaults, which earlier tests may have
        // changed.
        new SeamarksConfig().ApplyToArchetypes();
        var lamp = new BeaconInfo { Pos = new BlockPos(0, 70, 0), Tier = BeaconTier.OilLamp };
        Assert.Equal(6f * (4f + 2f) + 700f, BeaconVisibility.MaxRange(lamp, 64, 4f), 3);

        lamp.PlateCount = 4;
        lamp.PlateMetal = PlateMetal.Electrum;
        lamp.HasPrism = true;
        // Four electrum plates and a prism each add 500 to the lamp's 736.
        Assert.Equal(6f * (4f + 2f) + 700f + 500f + 500f, BeaconVisibility.MaxRange(lamp, 64, 4f), 3);

        var fire = new BeaconInfo { Pos = new BlockPos(0, 76, 0), Tier = BeaconTier.Fire, PlateCount = 4, HasPrism = true };
        // The Fire tier takes neither plates nor prism, leaving 6 × 4 + 300 = 324.
        Assert.Equal(6f * (4f + 0f) + 300f, BeaconVisibility.MaxRange(fire, 64, -3f), 3);
    }

    [Fact]
    public void AFixedPrismBeamsAlongItsHeadingWithAGlowNearTheLamp()
    {
        new SeamarksConfig().ApplyToArchetypes();
        var lamp = new BeaconInfo { Pos = new BlockPos(0, 64, 0), Tier = BeaconTier.OilLamp };
        float Factor(double x, double z) => BeaconVisibility.DirectionalBeamFactor(lamp, new Vec3d(0.5 + x, 64.5, 0.5 + z));

        Assert.Equal(1f, Factor(-500, 0));
        lamp.HasPrism = true;
        lamp.HeadingRad = MathF.PI / 2f; // beam length 1200, full to 936
        Assert.Equal(1f, Factor(500, 300));
        // 1068 lies halfway between 936 (full) and 1200 (the beam's end), giving 0.5.
        Assert.Equal(0.5f, Factor(1068, 0), 3);
        Assert.Equal(0f, Factor(-500, 0));
        Assert.Equal(0f, Factor(500, 600));
        // Behind the heading but close to the lamp, the glow gives 0.3.
        Assert.Equal(0.3f, Factor(-5, 0), 3);
        lamp.MechanicalActive = true;
        // Under mechanical rotation the beam reaches every side.
        Assert.Equal(1f, Factor(-500, 0));
        Assert.Equal(1f, BeaconVisibility.DirectionalBeamFactor(new BeaconInfo { Pos = lamp.Pos, HasPrism = true }, new Vec3d(-500, 64, 0)));
    }
}
