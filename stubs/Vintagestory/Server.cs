// Stand-in for the game host (not the game itself): the server side's API as the Seamarks mod and the
// console host call it.
namespace Vintagestory.API.Server;

using ProtoBuf;
using Vintagestory.API.Common;

/// <summary>
/// Adds no members here, unlike the game's IServerPlayer, which declares server-side members of its
/// own.
/// </summary>
public interface IServerPlayer : IPlayer
{
}

public static class Privilege
{
    public const string chat = "chat";
}

public interface ICoreServerAPI : ICoreAPI
{
    new NetworkApi<IServerNetworkChannel> Network { get; }
    ServerEventApi Event { get; }
    WorldManagerApi WorldManager { get; }
    ChatCommandApi ChatCommands { get; }
}

public class ServerApi(IWorldAccessor world, SaveGame saveGame, string dataFolder, Action<string> log)
    : CoreApi(new NetworkApi<IServerNetworkChannel>("server", log), world, dataFolder), ICoreServerAPI
{
    public new NetworkApi<IServerNetworkChannel> Network => (NetworkApi<IServerNetworkChannel>)base.Network;
    public ServerEventApi Event { get; } = new();
    public WorldManagerApi WorldManager { get; } = new() { SaveGame = saveGame };
    public ChatCommandApi ChatCommands { get; } = new();
}

public class ServerEventApi : EventApi
{
    public event Action<IServerPlayer>? PlayerNowPlaying;
    public event Action<IServerPlayer>? PlayerDisconnect;
    public event Action? SaveGameLoaded;

    public void TriggerPlayerNowPlaying(IServerPlayer player) => this.PlayerNowPlaying?.Invoke(player);

    public void TriggerPlayerDisconnect(IServerPlayer player) => this.PlayerDisconnect?.Invoke(player);

    public void TriggerSaveGameLoaded() => this.SaveGameLoaded?.Invoke();
}

public class WorldManagerApi
{
    public required SaveGame SaveGame { get; init; }
}

/// <summary>The save game's mod data, kept protobuf-serialized by key.</summary>
public class SaveGame
{
    private readonly Dictionary<string, byte[]> data = new();

    public T GetData<T>(string name, T defaultValue)
    {
        if (!this.data.TryGetValue(name, out var bytes)) return defaultValue;
        return Serializer.Deserialize<T>(new MemoryStream(bytes));
    }

    public void StoreData<T>(string name, T value)
    {
        var stream = new MemoryStream();
        Serializer.Serialize(stream, value);
        this.data[name] = stream.ToArray();
    }
}
