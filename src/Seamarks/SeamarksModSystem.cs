/*
 * Registers the mod's network channel, packet types and block classes on both sides, then starts
 * the side-specific parts. On the server it loads the config or falls back to defaults, writes it
 * back, and pushes its values into the shared per-tier archetype table before building
 * BeaconServer. The server also relays gaze packets into the eye-shield animation and adds a
 * command that toggles mechanical rotation on the targeted beacon. On the client it creates
 * BeaconClient and a debug gaze command. Dispose releases whichever of Server and Client was
 * created.
 */
using Seamarks.Beacon;
using Seamarks.Beacon.Client;
using Seamarks.Beacon.Server;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;

namespace Seamarks;

/// <summary>
/// Root mod entry.
/// </summary>
public class SeamarksModSystem : ModSystem
{
    public const string Domain = "seamarks";
    public const string ChannelName = Domain;

    public BeaconServer? Server { get; private set; }
    public BeaconClient? Client { get; private set; }

    public override void Start(ICoreAPI api)
    {
        api.Network
            .RegisterChannel(ChannelName)
            .RegisterMessageType<BeaconAddPacket>()
            .RegisterMessageType<BeaconRemovePacket>()
            .RegisterMessageType<BeaconFullSyncPacket>()
            .RegisterMessageType<BeaconTuningPacket>()
            .RegisterMessageType<BeaconGazeStatePacket>();

        api.RegisterBlockClass("BlockBeacon", typeof(BlockBeacon));
        api.RegisterBlockEntityClass("BlockEntityBeacon", typeof(BlockEntityBeacon));
        api.RegisterBlockClass("BlockPrism", typeof(BlockPrism));
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        var config = api.LoadModConfig<SeamarksConfig>(SeamarksConfig.FileName) ?? new SeamarksConfig();
        // Storing straight after loading writes the defaults out when no file was found.
        api.StoreModConfig(config, SeamarksConfig.FileName);
        // Runs before BeaconServer is built, because ApplyTuning replaces entries in the static
        // ByTier array that the range, falloff and fuel calculations read.
        config.ApplyToArchetypes();

        Server = new BeaconServer(api);
        // A client's gaze packet starts or stops the pose on that player's entity; SetGazing
        // returns early for a null entity.
        api.Network.GetChannel(ChannelName)
            .SetMessageHandler<BeaconGazeStatePacket>((fromPlayer, packet) =>
                BeaconGaze.SetGazing(fromPlayer?.Entity, packet.Gazing));

        api.ChatCommands.Create("seamarksmech")
            .WithDescription(Lang.Get("seamarks:cmd-seamarksmech-desc"))
            .RequiresPlayer()
            .RequiresPrivilege(Privilege.chat)
            .HandleWith(args =>
            {
                var blockSelection = args.Caller.Player?.CurrentBlockSelection;
                if (blockSelection == null)
                    return TextCommandResult.Error(Lang.Get("seamarks:cmd-error-notlookingatblock"));

                // Rejects any targeted block whose block entity is not a beacon.
                if (api.World.BlockAccessor.GetBlockEntity(blockSelection.Position) is not BlockEntityBeacon entity)
                    return TextCommandResult.Error(Lang.Get("seamarks:cmd-error-notlookingatbeacon"));

                entity.ToggleMechanical();
                return TextCommandResult.Success(Lang.Get("seamarks:cmd-success-mechanicaltoggled"));
            });
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
        var client = new BeaconClient(this, api);
        Client = client;

        // Debug helper: reports the eye-shield gaze check for the nearest known OilLamp beacon.
        // Client commands use the "." prefix (e.g. ".seamarksgaze"), not "/".
        api.ChatCommands.Create("seamarksgaze")
            .WithDescription("Debug: report the eye-shield gaze check for the nearest known OilLamp beacon. Invoke as .seamarksgaze (client command - dot prefix, not slash).")
            .RequiresPlayer()
            .HandleWith(_ => TextCommandResult.Success(client.GazeWatcher.DescribeNearestLamp()));
    }

    public override void Dispose()
    {
        // Either may be null when its side never started.
        Server?.Dispose();
        Client?.Dispose();
    }
}
