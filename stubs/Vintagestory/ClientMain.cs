// Stand-in for the game host (not the game itself): the client's world and camera, as the Seamarks
// mod's blip renderer casts and reads them.
namespace Vintagestory.Client.NoObf;

using Vintagestory.API.Common;

public class ClientMain(GameWorld world) : GameWorld(world.Calendar, world.SeaLevel, world.BlockAccessor)
{
    public IPlayer? Player { get; set; }
    public PlayerCamera MainCamera { get; } = new();
}

public class PlayerCamera
{
    public float ZFar = 1000f;
}
