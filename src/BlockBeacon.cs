using Vintagestory.API.Common;

namespace Seamarks.Beacon;

/// <summary>A beacon block, of the tier its <c>type</c> variant names; its state is in BlockEntityBeacon.</summary>
public class BlockBeacon : Block
{
    /// <summary>Fuels, lights or plates the beacon with what the player holds (server side).</summary>
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) =>
        world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityBeacon beacon && beacon.OnInteract(byPlayer);
}
