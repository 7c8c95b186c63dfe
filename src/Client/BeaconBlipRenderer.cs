/*
 * Sets up the GPU resources and frame hooks for beacon marks. On construction it builds the shader
 * program, rebuilds it whenever the game reloads shaders, uploads one quad mesh and registers for
 * the AfterOIT stage. Once the level finalizes, Init pushes the camera's far plane out to the draw
 * distance so that far marks are not clipped. FadeNearMaxRange and PulseFactor turn distance and
 * elapsed time into brightness multipliers. Dispose drops the registrations and frees the mesh.
 */
namespace Seamarks.Beacon.Client;

using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.Client.NoObf;

// Draws beacons as distant horizon marks using a custom "beacon" shader.
public sealed partial class BeaconBlipRenderer : IRenderer
{
    private readonly SeamarksModSystem modSystem;
    private readonly ICoreClientAPI capi;
    private IShaderProgram? prog;
    private MeshRef? quadMeshRef;

    public double RenderOrder => 0.1;
    public int RenderRange => 9999;

    /// <summary>
    /// Also the far-plane distance that Init enforces on the camera.
    /// </summary>
    public const float MaxBeaconDrawDistance = 8192f;

    private const float ThirdPersonPinMarginBlocks = 0.5f;
    private const float MinThirdPersonPinBlocks = 1f;

    public BeaconBlipRenderer(SeamarksModSystem modSystem, ICoreClientAPI capi)
    {
        this.modSystem = modSystem;
        this.capi = capi;

        // The handler is subscribed before the first load, so every later shader reload rebuilds
        // prog. LoadShader returns bool, which is the form this event takes.
        capi.Event.ReloadShader += this.LoadShader;
        this.LoadShader();

        // A single unit quad is uploaded once and kept until Dispose.
        this.quadMeshRef = capi.Render.UploadMesh(QuadMeshUtil.GetQuad());
        capi.Event.RegisterRenderer(this, EnumRenderStage.AfterOIT);
        capi.Event.LevelFinalize += this.Init;
    }

    public void Init()
    {
        // The cast to ClientMain gives access to the main camera, whose far plane the public API
        // does not set.
        var cm = (ClientMain)this.capi.World;
        PlayerCamera camera = cm.MainCamera;
        // This only raises the far plane and never shrinks a larger value that is already set.
        if (camera.ZFar < MaxBeaconDrawDistance)
        {
            camera.ZFar = MaxBeaconDrawDistance;
            // The projection matrix is built from ZFar, so it must be rebuilt for the new far
            // plane to apply.
            this.capi.Render.Reset3DProjection();
        }
    }

    public bool LoadShader()
    {
        this.prog = this.capi.Shader.NewShaderProgram();
        this.prog.AssetDomain = SeamarksModSystem.Domain;
        this.prog.VertexShader = this.capi.Shader.NewShader(EnumShaderType.VertexShader);
        this.prog.FragmentShader = this.capi.Shader.NewShader(EnumShaderType.FragmentShader);
        // Registers a file-based program named "beacon" under the mod's asset domain, which
        // locates its vertex and fragment sources.
        this.capi.Shader.RegisterFileShaderProgram("beacon", this.prog);

        return this.prog.Compile();
    }

    /// <summary>
    /// Example: maxRange 1000 and fraction 0.8 give falloffStart 800. At dist 900 this returns 1 -
    /// 100/200 = 0.5, and at 1000 it returns 0. SeamarksConfig caps the fraction at 0.99, which
    /// keeps the divisor above zero while maxRange is positive.
    /// </summary>
    private static float FadeNearMaxRange(double dist, float maxRange, float falloffStartFraction)
    {
        var falloffStart = maxRange * falloffStartFraction;
        if (dist <= falloffStart) return 1f;
        return 1f - (float)((dist - falloffStart) / (maxRange - falloffStart));
    }

    /// <summary>
    /// Brightness factor for a beacon whose archetype supports mechanical rotation and which is
    /// mechanically active; 1 otherwise.
    /// </summary>
    private static float PulseFactor(
        in BeaconArchetypeData archetype,
        bool mechanicallyActive,
        long elapsedMilliseconds)
    {
        // Besides gating on the archetype, the period check prevents a division by zero on the
        // next lines.
        if (!mechanicallyActive || !archetype.SupportsMechanicalRotation || archetype.PulsePeriodRealSeconds <= 0f)
        {
            return 1f;
        }

        var elapsedSeconds = elapsedMilliseconds / 1000f;
        // One full cosine cycle per period. With a period of 2 s, elapsed 0 s gives cos01 = 1
        // (full brightness), and elapsed 1 s gives phase π and cos01 = 0.
        var phase = elapsedSeconds / archetype.PulsePeriodRealSeconds * MathF.PI * 2f;
        var cos01 = 0.5f + 0.5f * MathF.Cos(phase);
        // Blends between PulseMinBrightness (trough) and 1 (peak).
        return archetype.PulseMinBrightness + (1f - archetype.PulseMinBrightness) * cos01;
    }

    public void Dispose()
    {
        this.capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterOIT);

        this.quadMeshRef?.Dispose();
        this.quadMeshRef = null;

        this.capi.Event.ReloadShader -= this.LoadShader;
        this.capi.Event.LevelFinalize -= this.Init;

        GC.SuppressFinalize(this);
    }
}
