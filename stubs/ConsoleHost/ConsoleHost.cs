// Console host standing in for the game (not the game itself): it does the game's part for the
// Seamarks mod and no more. It loads SeamarksModSystem on a server side and on a client side in one
// process, on one world, and runs one typed command a line, printing what comes back.
namespace Seamarks.ConsoleHost;

using System.Text.Json.Nodes;
using Seamarks.Beacon;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Client.NoObf;
using Vintagestory.GameContent;

public sealed class ConsoleHost : IDisposable
{
    public const int SeaLevel = 64;

    private readonly string dataFolder;
    private readonly string assetsFolder;
    private readonly string modid;
    private readonly TextWriter output;
    private readonly GameWorld world = new(new GameCalendar(), SeaLevel, new BlockAccessor());
    private readonly SaveGame saveGame = new();
    private Dictionary<string, Block> blocks = new();
    private long clockMilliseconds;
    private Player? serverPlayer;
    private Player? clientPlayer;

    public ConsoleHost(string dataFolder, TextWriter output, string? assetsFolder = null)
    {
        this.dataFolder = dataFolder;
        this.output = output;
        this.assetsFolder = assetsFolder ?? Path.Combine(AppContext.BaseDirectory, "assets");
        var modinfo = Path.Combine(AppContext.BaseDirectory, "modinfo.json");
        this.modid = (string)JsonNode.Parse(File.ReadAllText(modinfo))!["modid"]!;
        Lang.Load(this.assetsFolder);
        this.StartSides();
    }

    public ServerApi Server { get; private set; } = null!;
    public ClientApi Client { get; private set; } = null!;
    public SeamarksModSystem ServerMod { get; private set; } = null!;
    public SeamarksModSystem ClientMod { get; private set; } = null!;

    /// <summary>Loads the mod on both sides (Start, then the side's start), then the save game and
    /// the world's block entities.</summary>
    private void StartSides()
    {
        this.Server = new ServerApi(this.world, this.saveGame, this.dataFolder, this.output.WriteLine);
        this.Client = new ClientApi(new ClientMain(this.world), this.assetsFolder, this.dataFolder, this.output.WriteLine);
        this.Server.Event.RunUntil(this.clockMilliseconds);
        this.Client.Event.RunUntil(this.clockMilliseconds);
        this.ServerMod = new SeamarksModSystem();
        this.ClientMod = new SeamarksModSystem();
        this.Server.ModLoader.Systems.Add(this.ServerMod);
        this.Client.ModLoader.Systems.Add(this.ClientMod);
        this.ServerMod.Start(this.Server);
        this.ServerMod.StartServerSide(this.Server);
        this.ClientMod.Start(this.Client);
        this.ClientMod.StartClientSide(this.Client);
        this.blocks = BlockTypes.Load(this.assetsFolder, this.modid, this.Server);
        this.Server.Event.TriggerSaveGameLoaded();
        // Block entities here are made and initialized only with the server API, so the client has
        // none. In the game, each side has its own block entity, initialized with that side's API.
        foreach (var blockEntity in this.world.BlockAccessor.BlockEntities.Values) blockEntity.Initialize(this.Server);
    }

    /// <summary>The player enters: the server hears of it and the client's level is finalized.</summary>
    private void Connect()
    {
        this.Client.World.Player = this.clientPlayer;
        this.Client.Network.Player = this.serverPlayer;
        this.Server.Network.Peer = this.Client.Network;
        this.Client.Network.Peer = this.Server.Network;
        this.Server.Event.TriggerPlayerNowPlaying(this.serverPlayer!);
        this.Client.Event.TriggerLevelFinalize();
        this.output.WriteLine($"{this.serverPlayer!.PlayerUID} joined; camera far plane {this.Client.World.MainCamera.ZFar}");
    }

    private Player NewPlayer(string name, string side) =>
        new(name, new EntityPlayer { AnimManager = new AnimationManager(change => this.output.WriteLine($"{side} {name}: {change}")) });

    private static BlockPos Position(string[] words, int at) =>
        new(int.Parse(words[at]), int.Parse(words[at + 1]), int.Parse(words[at + 2]));

    public void Execute(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        try
        {
            this.Run(line, words);
        }
        catch (Exception exception) when (exception is FormatException or IndexOutOfRangeException)
        {
            this.output.WriteLine($"usage? {line}");
        }
    }

    private void Run(string line, string[] words)
    {
        var accessor = this.world.BlockAccessor;
        if (words[0] == "join")
        {
            this.serverPlayer = this.NewPlayer(words[1], "server");
            this.clientPlayer = this.NewPlayer(words[1], "client");
            this.MoveTo(double.Parse(words[2]), double.Parse(words[3]), double.Parse(words[4]));
            this.Connect();
            return;
        }
        if (line[0] is '/' or '.')
        {
            var server = line[0] == '/';
            var commands = server ? this.Server.ChatCommands : this.Client.ChatCommands;
            var result = commands.Commands.GetValueOrDefault(words[0][1..])?.Execute(server ? this.serverPlayer : this.clientPlayer);
            this.output.WriteLine(result == null ? $"no command {words[0]}" : $"{(result.IsError ? "error" : "ok")}: {result.StatusMessage}");
            return;
        }
        switch (words[0])
        {
            case "hours":
                // The calendar jumps at once here, without running any tick listener. In the game,
                // the calendar advances gradually as the world ticks.
                this.world.Calendar.TotalHours += double.Parse(words[1]);
                this.output.WriteLine($"total hours {this.world.Calendar.TotalHours}");
                return;
            case "wait":
                // Both sides' tick listeners run as the time passes, in steps of a tenth of a second.
                for (long end = this.clockMilliseconds + (long)(double.Parse(words[1]) * 1000); this.clockMilliseconds < end;)
                {
                    this.clockMilliseconds = Math.Min(end, this.clockMilliseconds + 100);
                    this.Server.Event.RunUntil(this.clockMilliseconds);
                    this.Client.Event.RunUntil(this.clockMilliseconds);
                }
                return;
            case "render":
                this.Client.Render.Draws.Clear();
                foreach (var renderer in this.Client.Event.Renderers.ToArray()) renderer.OnRenderFrame(1 / 60f, EnumRenderStage.AfterOIT);
                foreach (var draw in this.Client.Render.Draws)
                {
                    var uniforms = draw.Uniforms.Where(uniform => uniform.Value is not float[]).Select(uniform => $"{uniform.Key}={uniform.Value:0.###}");
                    this.output.WriteLine($"draw {draw.Program}: {string.Join(" ", uniforms)}");
                }
                this.output.WriteLine($"{this.Client.Render.Draws.Count} blip(s) drawn");
                return;
            case "beacons":
                this.PrintBeacons("server", this.ServerMod.Server!.Registry.All.Values);
                this.PrintBeacons("client", this.ClientMod.Client!.Registry.All.Values);
                return;
            case "restart":
                if (this.serverPlayer != null) this.Server.Event.TriggerPlayerDisconnect(this.serverPlayer);
                this.ServerMod.Dispose();
                this.ClientMod.Dispose();
                this.StartSides();
                this.output.WriteLine("restarted");
                if (this.serverPlayer != null) this.Connect();
                return;
        }
        if (this.serverPlayer == null)
        {
            this.output.WriteLine($"join first, or no command {words[0]}");
            return;
        }
        var hand = this.serverPlayer.Entity.RightHandItemSlot;
        switch (words[0])
        {
            case "move":
                this.MoveTo(double.Parse(words[1]), double.Parse(words[2]), double.Parse(words[3]));
                this.output.WriteLine($"at {this.serverPlayer.Entity.Pos.XYZ}");
                break;
            case "look":
                this.LookAt(Position(words, 1));
                break;
            case "hold":
                float burnSeconds = words.Length > 3 ? float.Parse(words[3]) : 0f;
                hand.Itemstack = new ItemStack
                {
                    Collectible = new CollectibleObject
                    {
                        Code = new AssetLocation(words[1]),
                        CombustibleProps = burnSeconds > 0 ? new CombustibleProperties { BurnDuration = burnSeconds } : null,
                    },
                    StackSize = words.Length > 2 ? int.Parse(words[2]) : 1,
                };
                this.output.WriteLine($"holding {hand.Itemstack}");
                break;
            case "place":
                this.Place(words[1], Position(words, 2));
                break;
            case "use":
                var pos = Position(words, 1);
                var used = accessor.GetBlock(pos).OnBlockInteractStart(this.Server.World, this.serverPlayer, new BlockSelection { Position = pos });
                this.output.WriteLine($"{(used ? "used" : "nothing happened")}; holding {hand.Itemstack?.ToString() ?? "nothing"}");
                break;
            case "break":
                var broken = Position(words, 1);
                if (!accessor.Blocks.Remove(broken, out var block))
                {
                    this.output.WriteLine($"nothing stands at {broken}");
                    break;
                }
                if (accessor.BlockEntities.Remove(broken, out var blockEntity)) blockEntity.OnBlockRemoved();
                block.OnBlockRemoved(this.Server.World, broken);
                this.output.WriteLine($"broke {block.Code} at {broken}");
                break;
            default:
                this.output.WriteLine($"no command {words[0]}");
                break;
        }
    }

    private void MoveTo(double x, double y, double z)
    {
        foreach (var player in new[] { this.serverPlayer!, this.clientPlayer! })
        {
            (player.Entity.Pos.X, player.Entity.Pos.Y, player.Entity.Pos.Z) = (x, y, z);
        }
    }

    /// <summary>Turns the view to the block's centre and selects it; an empty position selects nothing.</summary>
    private void LookAt(BlockPos pos)
    {
        var eye = this.serverPlayer!.Entity.CameraPos;
        double dx = pos.X + 0.5 - eye.X, dy = pos.Y + 0.5 - eye.Y, dz = pos.Z + 0.5 - eye.Z;
        float yaw = (float)Math.Atan2(dx, dz);
        float pitch = (float)Math.Atan2(dy, Math.Sqrt(dx * dx + dz * dz));
        foreach (var player in new[] { this.serverPlayer, this.clientPlayer! })
        {
            (player.Entity.Pos.Pitch, player.Entity.Pos.Yaw) = (pitch, yaw);
        }
        (this.Client.Input.MousePitch, this.Client.Input.MouseYaw) = (pitch, yaw);
        var selected = this.world.BlockAccessor.Blocks.ContainsKey(pos);
        this.serverPlayer.CurrentBlockSelection = selected ? new BlockSelection { Position = pos } : null;
        this.output.WriteLine($"looking at {pos} (pitch {pitch:0.###}, yaw {yaw:0.###}){(selected ? "" : ", nothing selected")}");
    }

    private void Place(string code, BlockPos pos)
    {
        var block = this.blocks.GetValueOrDefault(code) ?? this.blocks.GetValueOrDefault($"{this.modid}:{code}")
            ?? this.blocks.GetValueOrDefault($"game:{code}");
        var accessor = this.world.BlockAccessor;
        if (block == null || accessor.Blocks.ContainsKey(pos))
        {
            this.output.WriteLine(block == null ? $"no block {code}" : $"{pos} is taken");
            return;
        }
        accessor.Blocks[pos] = block;
        if (block.EntityClass != null)
        {
            var blockEntity = (BlockEntity)Activator.CreateInstance(this.Server.BlockEntityClasses[block.EntityClass])!;
            (blockEntity.Pos, blockEntity.Block) = (pos, block);
            accessor.BlockEntities[pos] = blockEntity;
            blockEntity.Initialize(this.Server);
        }
        block.OnBlockPlaced(this.Server.World, pos, this.serverPlayer!);
        this.output.WriteLine($"placed {block.Code} at {pos}");
    }

    private void PrintBeacons(string side, IEnumerable<BeaconInfo> beacons)
    {
        var now = this.world.Calendar.TotalHours;
        foreach (var info in beacons)
        {
            this.output.WriteLine(
                $"{side}: {info.Tier} at {info.Pos} fuel {info.FuelHoursAtIgnition:0.##}h ignited {info.IgnitedAtTotalHours:0.##} " +
                $"burning {info.IsBurning(now)} plates {info.PlateCount} {info.PlateMetal} prism {info.HasPrism} " +
                $"heading {info.HeadingRad:0.###} mechanical {info.MechanicalActive}");
        }
        this.output.WriteLine($"{side}: {beacons.Count()} beacon(s)");
    }

    /// <summary>End of play: both sides are disposed.</summary>
    public void Dispose()
    {
        this.ServerMod.Dispose();
        this.ClientMod.Dispose();
        this.output.WriteLine("server and client stopped");
    }
}
