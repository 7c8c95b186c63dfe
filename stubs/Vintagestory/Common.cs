// Stand-in for the game host (not the game itself): the common API types that the Seamarks mod and
// the console host call, written from those calls.
namespace Vintagestory.API.Common;

using System.Text.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

/// <summary>A mod's entry point, loaded by the host on each side.</summary>
public abstract class ModSystem
{
    public virtual void Start(ICoreAPI api) { }
    public virtual void StartServerSide(ICoreServerAPI api) { }
    public virtual void StartClientSide(ICoreClientAPI api) { }
    public virtual void Dispose() { }
}

/// <summary>What both sides offer a mod.</summary>
public interface ICoreAPI
{
    NetworkApi Network { get; }
    IWorldAccessor World { get; }
    ModLoader ModLoader { get; }
    void RegisterBlockClass(string className, Type blockType);
    void RegisterBlockEntityClass(string className, Type blockEntityType);
    T? LoadModConfig<T>(string filename);
    void StoreModConfig<T>(T config, string filename);
}

/// <summary>The part of a side's API that both sides share.</summary>
public abstract class CoreApi : ICoreAPI
{
    private static readonly JsonSerializerOptions ConfigJson = new() { IncludeFields = true, WriteIndented = true };
    private readonly string dataFolder;

    protected CoreApi(NetworkApi network, IWorldAccessor world, string dataFolder)
    {
        this.Network = network;
        this.World = world;
        this.dataFolder = dataFolder;
    }

    public NetworkApi Network { get; }
    public IWorldAccessor World { get; }
    public ModLoader ModLoader { get; } = new();
    public Dictionary<string, Type> BlockClasses { get; } = new();
    public Dictionary<string, Type> BlockEntityClasses { get; } = new();

    public void RegisterBlockClass(string className, Type blockType) => this.BlockClasses[className] = blockType;

    public void RegisterBlockEntityClass(string className, Type blockEntityType) =>
        this.BlockEntityClasses[className] = blockEntityType;

    private string ConfigPath(string filename) => Path.Combine(this.dataFolder, "ModConfig", filename);

    /// <summary>Reads ModConfig/filename of the data folder; default where it is missing.</summary>
    public T? LoadModConfig<T>(string filename) =>
        File.Exists(this.ConfigPath(filename))
            ? JsonSerializer.Deserialize<T>(File.ReadAllText(this.ConfigPath(filename)), ConfigJson)
            : default;

    public void StoreModConfig<T>(T config, string filename)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(this.ConfigPath(filename))!);
        File.WriteAllText(this.ConfigPath(filename), JsonSerializer.Serialize(config, ConfigJson));
    }
}

/// <summary>The mod systems loaded on one side.</summary>
public class ModLoader
{
    public List<ModSystem> Systems { get; } = new();

    public T GetModSystem<T>() where T : ModSystem => this.Systems.OfType<T>().First();
}

/// <summary>Tick listeners, run by the host at their intervals as time passes.</summary>
public class EventApi
{
    private readonly Dictionary<long, (Action<float> OnTick, int Interval, long Next)> listeners = new();
    private long nextId;

    public long Now { get; private set; }

    public long RegisterGameTickListener(Action<float> onTick, int millisecondInterval)
    {
        this.listeners[++this.nextId] = (onTick, millisecondInterval, this.Now + millisecondInterval);
        return this.nextId;
    }

    public void UnregisterGameTickListener(long listenerId) => this.listeners.Remove(listenerId);

    /// <summary>Moves the clock to now, running each listener as often as its interval falls due.</summary>
    public void RunUntil(long now)
    {
        this.Now = now;
        foreach (var id in this.listeners.Keys.ToArray())
        {
            while (this.listeners.TryGetValue(id, out var listener) && listener.Next <= now)
            {
                this.listeners[id] = listener with { Next = listener.Next + listener.Interval };
                listener.OnTick(listener.Interval / 1000f);
            }
        }
    }
}

public class AssetLocation
{
    public AssetLocation(string code)
    {
        var parts = code.Split(':', 2);
        (this.Domain, this.Path) = parts.Length == 2 ? (parts[0], parts[1]) : ("game", code);
    }

    public string Domain { get; }
    public string Path { get; }

    public override string ToString() => $"{this.Domain}:{this.Path}";
}

public class CombustibleProperties
{
    public float BurnDuration;
}

public class CollectibleObject
{
    public required AssetLocation Code;
    public CombustibleProperties? CombustibleProps;
}

public class ItemStack
{
    public required CollectibleObject Collectible;
    public int StackSize = 1;

    public override string ToString() => $"{this.StackSize}x {this.Collectible.Code}";
}

public class ItemSlot
{
    public ItemStack? Itemstack;

    /// <summary>Takes up to the given quantity out of the slot, emptying it when none are left.</summary>
    public void TakeOut(int quantity)
    {
        if (this.Itemstack == null) return;
        this.Itemstack.StackSize -= quantity;
        if (this.Itemstack.StackSize <= 0) this.Itemstack = null;
    }
}

public class BlockSelection
{
    public required BlockPos Position;
}

public interface IPlayer
{
    string PlayerUID { get; }
    EntityPlayer Entity { get; }
    BlockSelection? CurrentBlockSelection { get; }
}

/// <summary>A player as one side sees it: one for the server, one for the client.</summary>
public class Player(string playerUid, EntityPlayer entity) : IServerPlayer
{
    public string PlayerUID => playerUid;
    public EntityPlayer Entity => entity;
    public BlockSelection? CurrentBlockSelection { get; set; }
    public HashSet<string> Privileges { get; } = [Privilege.chat];
}

public enum EnumAnimationBlendMode
{
    Add,
    AddAverage,
}

public class AnimationMetaData
{
    public string Code = "";
    public string Animation = "";
    public EnumAnimationBlendMode BlendMode;
    public float EaseInSpeed;
    public Dictionary<string, float> ElementWeight = new();
    public Dictionary<string, EnumAnimationBlendMode> ElementBlendMode = new();
    public bool WithFpVariant;

    public AnimationMetaData Init() => this;
}

/// <summary>Keeps each animation started until it is stopped, and tells the host of each change.</summary>
public class AnimationManager(Action<string> log)
{
    public HashSet<string> Active { get; } = new();

    public void StartAnimation(AnimationMetaData animation)
    {
        if (this.Active.Add(animation.Code)) log($"animation started: {animation.Code}");
    }

    public void StopAnimation(string code)
    {
        if (this.Active.Remove(code)) log($"animation stopped: {code}");
    }
}
