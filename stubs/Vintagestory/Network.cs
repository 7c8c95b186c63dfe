// Stand-in for the game host (not the game itself): an in-process network joining the server side
// and the client side. A packet sent is serialized with protobuf-net and the other side's handler
// gets the deserialized copy.
namespace Vintagestory.API.Common;

using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Server;

/// <summary>One side's network: its channels by name and the side at the other end.</summary>
public class NetworkApi(string side, Action<string> log)
{
    internal readonly Dictionary<string, NetworkChannel> Channels = new();
    internal readonly string Side = side;
    internal readonly Action<string> Log = log;

    /// <summary>The other side, while a player is connected.</summary>
    public NetworkApi? Peer { get; set; }

    /// <summary>On the client: the server's player of this connection, the sender of its packets.</summary>
    public IServerPlayer? Player { get; set; }

    public NetworkChannel RegisterChannel(string channelName) =>
        this.Channels[channelName] = new NetworkChannel(channelName, this);
}

public class NetworkApi<TChannel>(string side, Action<string> log) : NetworkApi(side, log)
{
    public TChannel GetChannel(string channelName) => (TChannel)(object)this.Channels[channelName];
}

public interface IServerNetworkChannel
{
    IServerNetworkChannel SetMessageHandler<T>(Action<IServerPlayer, T> handler);
    void SendPacket<T>(T message, params IServerPlayer[] players);
}

public interface IClientNetworkChannel
{
    IClientNetworkChannel SetMessageHandler<T>(Action<T> handler);
    void SendPacket<T>(T message);
}

public class NetworkChannel(string name, NetworkApi network) : IServerNetworkChannel, IClientNetworkChannel
{
    private readonly HashSet<Type> messageTypes = new();
    private readonly Dictionary<Type, Action<IServerPlayer?, object>> handlers = new();

    public NetworkChannel RegisterMessageType<T>()
    {
        this.messageTypes.Add(typeof(T));
        return this;
    }

    public IServerNetworkChannel SetMessageHandler<T>(Action<IServerPlayer, T> handler)
    {
        this.handlers[typeof(T)] = (player, message) => handler(player!, (T)message);
        return this;
    }

    public IClientNetworkChannel SetMessageHandler<T>(Action<T> handler)
    {
        this.handlers[typeof(T)] = (_, message) => handler((T)message);
        return this;
    }

    public void SendPacket<T>(T message, params IServerPlayer[] players)
    {
        foreach (var _ in players) this.Send(message, null);
    }

    public void SendPacket<T>(T message) => this.Send(message, network.Player);

    private void Send<T>(T message, IServerPlayer? sender)
    {
        if (!this.messageTypes.Contains(typeof(T)))
            throw new InvalidOperationException($"{typeof(T).Name} is not registered on channel {name}");
        if (network.Peer?.Channels.GetValueOrDefault(name) is not { } peer) return;
        network.Log($"{network.Side} -> {network.Peer.Side}: {typeof(T).Name}");
        var copy = Serializer.DeepClone(message)!;
        peer.handlers.GetValueOrDefault(typeof(T))?.Invoke(sender, copy);
    }
}
