/*
 * Drives a Session with typed host commands and checks each beacon as the server and client
 * registries hold it, along with the packet lines the host prints. Fuel, light, plates, prism and
 * the mech command are each applied through "use", "place" or a slash command, and the tests then
 * read the resulting BeaconInfo by position. A restart test checks that the saved state returns on
 * both sides.
 */
namespace Seamarks.Tests;

using Seamarks.Beacon;
using Vintagestory.API.MathTools;
using Xunit;

public class BeaconBlockTests
{
    /// <summary>
    /// Reads the server's copy; the client's copy is looked up separately where a test needs it.
    /// </summary>
    private static BeaconInfo Beacon(Session session, int x, int y, int z) =>
        session.Host.ServerMod.Server!.Registry.All[new BlockPos(x, y, z)];

    [Fact]
    public void ABeaconIsPlacedFuelledLitAndBrokenThroughTheRegistry()
    {
        using var session = new Session();
        // Two oil uses give 12 fuel hours, and "hours 1" moves the clock so the beacon is lit at
        // total hour 1.
        session.Run("join bob 0 64 0", "place beacon-oillamp 0 64 5", "hold oil 2", "use 0 64 5", "use 0 64 5", "hours 1");
        Assert.Equal(12f, Beacon(session, 0, 64, 5).FuelHoursAtIgnition);

        var lit = session.Run("hold firestarter", "use 0 64 5");

        Assert.Contains("server -> client: BeaconAddPacket", lit);
        Assert.Equal(1, Beacon(session, 0, 64, 5).IgnitedAtTotalHours);
        // Lit at hour 1 with 12 hours of fuel, it burns until hour 13: it is still burning at 12.9
        // and out at 13.
        Assert.True(session.Host.ClientMod.Client!.Registry.All[new BlockPos(0, 64, 5)].IsBurning(12.9));
        Assert.False(Beacon(session, 0, 64, 5).IsBurning(13));

        var topped = session.Run("hours 2", "hold oil", "use 0 64 5");
        Assert.Contains("used", topped);
        // "hours 2" adds to the clock, giving hour 3. Topping up restarts the count there with the
        // 10 hours left (13 - 3) plus 6 for the oil, giving 16.
        Assert.Equal((3, 16f), (Beacon(session, 0, 64, 5).IgnitedAtTotalHours, Beacon(session, 0, 64, 5).FuelHoursAtIgnition));

        Assert.Contains("server -> client: BeaconRemovePacket", session.Run("break 0 64 5"));
        Assert.Empty(session.Host.ServerMod.Server!.Registry.All);
        Assert.Empty(session.Host.ClientMod.Client!.Registry.All);
    }

    [Fact]
    public void FuelLightAndPlatesAreRefusedPastTheRulesAndNothingIsUsedUp()
    {
        using var session = new Session();
        session.Run("join bob 0 64 0", "place beacon-oillamp 0 64 5", "place beacon-fire 0 64 9", "place beacon-oillamp 0 64 12");
        // Reports "refused" where the host printed that nothing happened, and "used" otherwise.
        string Refused(string item, int x, int y, int z)
        {
            var output = session.Run($"hold {item}", $"use {x} {y} {z}");
            return output.Contains("nothing happened") ? "refused" : "used";
        }

        Assert.Equal("refused", Refused("firestarter", 0, 64, 5));   // nothing to light
        Assert.Equal("refused", Refused("stick 1 40", 0, 64, 5));    // not the lamp's fuel
        Assert.Equal("refused", Refused("oil", 0, 64, 9));           // fire burns combustibles only
        Assert.Equal("refused", Refused("metalplate-gold", 0, 64, 9));
        Assert.Equal("used", Refused("stick 1 40", 0, 64, 9));
        Assert.Equal(1.25f, Beacon(session, 0, 64, 9).FuelHoursAtIgnition);
        // The first log lifts the fuel to the 24-hour cap, so the second is refused and one log
        // stays in hand.
        Assert.Contains("nothing happened; holding 1x game:log", session.Run("hold log 2 800", "use 0 64 9", "use 0 64 9"));
        Assert.Equal(24f, Beacon(session, 0, 64, 9).FuelHoursAtIgnition);

        // Four oil uses make 24 hours, so the fifth is refused.
        session.Run("hold oil 5", "use 0 64 5", "use 0 64 5", "use 0 64 5", "use 0 64 5");
        Assert.Contains("nothing happened; holding 1x game:oil", session.Run("use 0 64 5"));
        Assert.Equal(24f, Beacon(session, 0, 64, 5).FuelHoursAtIgnition);

        // Four plates are taken and the fifth is refused. The lamp at 0 64 12 takes silver, which
        // then keeps gold off it.
        session.Run("hold metalplate-gold 5", "use 0 64 5", "use 0 64 5", "use 0 64 5", "use 0 64 5");
        Assert.Contains("nothing happened; holding 1x game:metalplate-gold", session.Run("use 0 64 5"));
        Assert.Equal("used", Refused("metalplate-silver", 0, 64, 12));
        Assert.Equal("refused", Refused("metalplate-gold", 0, 64, 12));
        Assert.Equal((4, 1, PlateMetal.Silver), (Beacon(session, 0, 64, 5).PlateCount, Beacon(session, 0, 64, 12).PlateCount, Beacon(session, 0, 64, 12).PlateMetal));
    }

    [Fact]
    public void APrismOnALampBeamsTheWayThePlayerFacedUntilItIsRemoved()
    {
        using var session = new Session();
        // The prism above the lamp takes the player's yaw after "look". The prism above the fire
        // tier is placed but not attached.
        session.Run("join bob 0 64 0", "place beacon-oillamp 5 64 0", "place beacon-fire 0 64 5", "look 5 64 0", "place prism 5 65 0", "place prism 0 65 5");

        Assert.True(Beacon(session, 5, 64, 0).HasPrism);
        Assert.Equal(session.Host.Client.Input.MouseYaw, Beacon(session, 5, 64, 0).HeadingRad);
        Assert.False(Beacon(session, 0, 64, 5).HasPrism);

        session.Run("break 5 65 0");
        Assert.False(Beacon(session, 5, 64, 0).HasPrism);
    }

    [Fact]
    public void MechCommandTogglesTheBeaconLookedAtOrSaysWhyNot()
    {
        using var session = new Session();
        session.Run("join bob 0 64 0", "place beacon-oillamp 0 64 5", "place stone 3 64 0");

        // The second printed line is the command's reply.
        Assert.Equal("error: You are not looking at a block", session.Run("look 0 64 20", "/seamarksmech").Split('\n')[1].Trim());
        Assert.Contains("error: The block you look at is not a beacon", session.Run("look 3 64 0", "/seamarksmech"));
        Assert.Contains("ok: Mechanical rotation toggled", session.Run("look 0 64 5", "/seamarksmech"));
        Assert.True(Beacon(session, 0, 64, 5).MechanicalActive);
    }

    [Fact]
    public void BeaconsAreSavedOnEveryChangeAndComeBackAfterARestart()
    {
        using var session = new Session();
        session.Run("join bob 0 64 0", "place beacon-oillamp 0 64 5", "hold oil", "use 0 64 5", "hold firestarter", "use 0 64 5",
            "hold metalplate-electrum", "use 0 64 5", "look 0 64 5", "place prism 0 65 5", "/seamarksmech");
        // Snapshots the beacon as an add packet so that its values can be compared after the
        // restart.
        var before = BeaconAddPacket.From(Beacon(session, 0, 64, 5));

        var restarted = session.Run("restart");

        Assert.Contains("BeaconFullSyncPacket", restarted);
        Assert.Equivalent(before, BeaconAddPacket.From(Beacon(session, 0, 64, 5)));
        Assert.Equivalent(before, BeaconAddPacket.From(session.Host.ClientMod.Client!.Registry.All[new BlockPos(0, 64, 5)]));
        // The block entity goes on with the saved beacon rather than a new one.
        session.Run("hold metalplate-electrum", "use 0 64 5");
        // A count of 2, not 1, shows the restored beacon kept its earlier plate.
        Assert.Equal(2, Beacon(session, 0, 64, 5).PlateCount);
    }
}
