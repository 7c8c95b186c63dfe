// Stand-in for the game host (not the game itself): the world, its blocks and block entities, as the
// Seamarks mod and the console host call them. One world's blocks serve both sides.
namespace Vintagestory.API.Common;

using Vintagestory.API.MathTools;

public interface IWorldAccessor
{
    GameCalendar Calendar { get; }
    int SeaLevel { get; }
    BlockAccessor BlockAccessor { get; }
}

public class GameWorld(GameCalendar calendar, int seaLevel, BlockAccessor blockAccessor) : IWorldAccessor
{
    public GameCalendar Calendar => calendar;
    public int SeaLevel => seaLevel;
    public BlockAccessor BlockAccessor => blockAccessor;
}

public class GameCalendar
{
    public double TotalHours { get; set; }
}

public class SideSolid
{
    public bool Any;
}

public class Block
{
    public AssetLocation Code = new("game:air");
    public string? EntityClass;
    public Dictionary<string, string> Variant = new();
    public SideSolid SideSolid = new();

    /// <summary>Right-click with what the player holds; true where the block did something.</summary>
    public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) => false;

    public virtual void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, IPlayer byPlayer) { }

    public virtual void OnBlockRemoved(IWorldAccessor world, BlockPos pos) { }
}

public abstract class BlockEntity
{
    public ICoreAPI Api = null!;
    public BlockPos Pos = null!;
    public Block Block = null!;

    /// <summary>Called when the block entity is placed and again when its world is loaded.</summary>
    public virtual void Initialize(ICoreAPI api) => this.Api = api;

    public virtual void OnBlockRemoved() { }
}

/// <summary>Blocks and block entities by position; air, with no solid side, where nothing stands.</summary>
public class BlockAccessor
{
    private static readonly Block Air = new();
    public Dictionary<BlockPos, Block> Blocks { get; } = new();
    public Dictionary<BlockPos, BlockEntity> BlockEntities { get; } = new();

    public Block GetBlock(BlockPos pos) => this.Blocks.GetValueOrDefault(pos) ?? Air;

    public BlockEntity? GetBlockEntity(BlockPos pos) => this.BlockEntities.GetValueOrDefault(pos);
}
