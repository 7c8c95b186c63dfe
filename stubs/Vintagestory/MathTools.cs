// Stand-in for the game host (not the game itself): the math types that the Seamarks mod and the
// console host call, written from those calls.
namespace Vintagestory.API.MathTools;

/// <summary>A block position; equal and hashed by its coordinates, so it can key a dictionary.</summary>
public class BlockPos : IEquatable<BlockPos>
{
    public int X;
    public int Y;
    public int Z;
    public int dimension;

    public BlockPos(int dimension) => this.dimension = dimension;

    public BlockPos(int x, int y, int z) => this.Set(x, y, z);

    public void Set(int x, int y, int z) => (this.X, this.Y, this.Z) = (x, y, z);

    /// <summary>Distance from the block's centre.</summary>
    public double DistanceTo(Vec3d pos) => new Vec3d(this.X + 0.5, this.Y + 0.5, this.Z + 0.5).DistanceTo(pos);

    public bool Equals(BlockPos? other) =>
        other != null && this.X == other.X && this.Y == other.Y && this.Z == other.Z && this.dimension == other.dimension;

    public override bool Equals(object? obj) => this.Equals(obj as BlockPos);

    public override int GetHashCode() => HashCode.Combine(this.X, this.Y, this.Z, this.dimension);

    public override string ToString() => $"{this.X} {this.Y} {this.Z}";
}

public class Vec3d
{
    public double X;
    public double Y;
    public double Z;

    public Vec3d(double x, double y, double z) => (this.X, this.Y, this.Z) = (x, y, z);

    /// <summary>Adds in place and returns this vector.</summary>
    public Vec3d Add(Vec3d other)
    {
        this.X += other.X;
        this.Y += other.Y;
        this.Z += other.Z;
        return this;
    }

    public Vec3d Clone() => new(this.X, this.Y, this.Z);

    public double LengthSq() => this.X * this.X + this.Y * this.Y + this.Z * this.Z;

    public double DistanceTo(Vec3d other) => new Vec3d(this.X - other.X, this.Y - other.Y, this.Z - other.Z).Length();

    public double Length() => Math.Sqrt(this.LengthSq());

    public override string ToString() => $"{this.X:0.##} {this.Y:0.##} {this.Z:0.##}";
}

public class Vec3f
{
    public float X;
    public float Y;
    public float Z;

    public Vec3f(float x, float y, float z) => (this.X, this.Y, this.Z) = (x, y, z);

    public double Dot(Vec3d other) => this.X * other.X + this.Y * other.Y + this.Z * other.Z;

    public override string ToString() => $"{this.X:0.###} {this.Y:0.###} {this.Z:0.###}";
}

public static class GameMath
{
    /// <summary>Smooth 0..1 ease: 3x² - 2x³.</summary>
    public static float SmoothStep(float x) => x * x * (3f - 2f * x);
}
