// Stand-in for the game host (not the game itself): makes blocks from a mod's block types
// (assets/<modid>/blocktypes/*.json: code, class, entityClass, one variant group, sidesolid) with the
// classes that its side registered, beside the host's own plain solid block, game:stone.
namespace Vintagestory.GameContent;

using System.Text.Json.Nodes;
using Vintagestory.API.Common;

public static class BlockTypes
{
    public static Dictionary<string, Block> Load(string assetsFolder, string modid, CoreApi api)
    {
        var blocks = new Dictionary<string, Block> { ["game:stone"] = new() { Code = new("game:stone"), SideSolid = { Any = true } } };
        foreach (var file in Directory.GetFiles(Path.Combine(assetsFolder, modid, "blocktypes"), "*.json"))
        {
            var type = JsonNode.Parse(File.ReadAllText(file))!;
            var group = type["variantgroups"]?[0];
            var states = group?["states"]!.AsArray().Select(state => (string?)state) ?? [null];
            foreach (var state in states)
            {
                var block = (Block)Activator.CreateInstance(api.BlockClasses[(string)type["class"]!])!;
                block.Code = new($"{modid}:{type["code"]}" + (state == null ? "" : "-" + state));
                block.EntityClass = (string?)type["entityClass"];
                if (state != null) block.Variant[(string)group!["code"]!] = state;
                block.SideSolid.Any = (bool?)type["sidesolid"]?["all"] ?? true;
                blocks[block.Code.ToString()] = block;
            }
        }
        return blocks;
    }
}
