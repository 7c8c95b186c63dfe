/*
 * Checks that the mod registers on both sides, what a joining player receives first, and that the
 * settings file reaches the tiers clamped. Parallel runs are off because
 * BeaconArchetypeData.ByTier is static and shared: these tests and the visibility tests overwrite
 * it with config values.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Seamarks.Tests;

using Seamarks.Beacon;
using Seamarks.Beacon.Server;
using Vintagestory.API.Server;
using Xunit;

public class StartAndSettingsTests
{
    [Fact]
    public void ModStartsOnBothSidesAndAJoiningPlayerGetsTuningThenFullSync()
    {
        using var session = new Session();
        Assert.Equal(["BlockBeacon", "BlockPrism"], session.Host.Server.BlockClasses.Keys.Order());
        Assert.Contains("BlockEntityBeacon", session.Host.Client.BlockEntityClasses.Keys);

        var joined = session.Run("join bob 0 64 0");

        // Tuning has to arrive before the full sync.
        Assert.Matches("server -> client: BeaconTuningPacket\\s+server -> client: BeaconFullSyncPacket", joined);
        Assert.Contains("camera far plane 8192", joined);
    }

    [Fact]
    public void SettingsAreWrittenWithDefaultsAndAnEditedRangeReachesTheClientClamped()
    {
        string dataFolder;
        using (var first = new Session())
        {
            dataFolder = first.DataFolder;
        }
        // The first session leaves the settings file behind with its defaults.
        var file = Path.Combine(dataFolder, "ModConfig", SeamarksConfig.FileName);
        var json = File.ReadAllText(file);
        Assert.Contains("\"RangeBonus\": 700", json);

        // Sets the 700 bonus to 1234 and the 300 bonus to -5; the assertions below expect -5 to be
        // clamped to 0.
        File.WriteAllText(file, json.Replace("\"RangeBonus\": 700", "\"RangeBonus\": 1234").Replace("\"RangeBonus\": 300", "\"RangeBonus\": -5"));
        using var second = new Session(dataFolder);
        Assert.Contains("BeaconTuningPacket", second.Run("join bob 0 64 0"));
        Assert.Equal(1234f, BeaconArchetypeData.ByTier[(int)BeaconTier.OilLamp].BaseIntensityRangeBonus);
        Assert.Equal(0f, BeaconArchetypeData.ByTier[(int)BeaconTier.Fire].BaseIntensityRangeBonus);

        // Server and client share one process, so the client's part is shown with a packet of its own.
        second.Host.Server.Network.GetChannel("seamarks").SendPacket(
            new BeaconTuningPacket { RangeBonusByTier = [10f, 20f], FalloffStartFractionByTier = [0.5f, 0.6f] }, (IServerPlayer)null!);
        // The arrays are indexed by tier. The Fire tier takes index 0 (falloff 0.5) and the
        // OilLamp tier takes index 1 (range bonus 20).
        Assert.Equal(20f, BeaconArchetypeData.ByTier[(int)BeaconTier.OilLamp].BaseIntensityRangeBonus);
        Assert.Equal(0.5f, BeaconArchetypeData.ByTier[(int)BeaconTier.Fire].FalloffStartFraction);
    }
}
