// Stand-in for the game host (not the game itself): entities and their positions, as the Seamarks mod
// and the console host call them.
namespace Vintagestory.API.Common.Entities;

using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

public class EntityPos
{
    public double X;
    public double Y;
    public double Z;
    public float Pitch;
    public float Yaw;

    public Vec3d XYZ => new(this.X, this.Y, this.Z);

    /// <summary>Unit view direction: yaw turns from +Z towards +X, pitch raises it towards +Y.</summary>
    public static Vec3f GetViewVector(float pitch, float yaw) =>
        new(MathF.Cos(pitch) * MathF.Sin(yaw), MathF.Sin(pitch), MathF.Cos(pitch) * MathF.Cos(yaw));
}

public class Entity
{
    public EntityPos Pos { get; } = new();
    public AnimationManager? AnimManager;
}

public class EntityPlayer : Entity
{
    public Vec3d LocalEyePos = new(0, 1.5, 0);
    public ItemSlot RightHandItemSlot { get; } = new();

    /// <summary>First-person camera: at the eyes.</summary>
    public Vec3d CameraPos => this.Pos.XYZ.Add(this.LocalEyePos);
}
