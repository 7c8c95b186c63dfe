using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Seamarks.Beacon;

/// <summary>A prism, placed directly on top of a beacon whose tier takes one; it hides no lamp, having
/// no solid side.</summary>
public class BlockPrism : Block
{
    public override void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, IPlayer byPlayer) =>
        BeaconBelow(world, blockPos)?.SetPrism(true, byPlayer.Entity.Pos.Yaw);

    public override void OnBlockRemoved(IWorldAccessor world, BlockPos pos) =>
        BeaconBelow(world, pos)?.SetPrism(false, 0f);

    private static BlockEntityBeacon? BeaconBelow(IWorldAccessor world, BlockPos pos) =>
        world.BlockAccessor.GetBlockEntity(new BlockPos(pos.X, pos.Y - 1, pos.Z)) as BlockEntityBeacon;
}
