/*
 * Draws one camera-relative blip per frame for each burning beacon in the client registry. A frame
 * draws nothing until the shader program, quad mesh, registry and camera all exist. The projection
 * and view matrices are set once before the loop, because every blip shares them. Each beacon then
 * gets its own offset, colour, size and brightness uniforms just before its mesh is drawn, since
 * RenderMesh uses the uniforms set at that moment.
 */
namespace Seamarks.Beacon.Client;

using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

// The frame: one blip for each burning beacon that the client knows and whose light reaches the camera.
public sealed partial class BeaconBlipRenderer
{
    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        var registry = this.modSystem.Client?.Registry;
        var camPos = this.capi.World.Player?.Entity.CameraPos;
        if (this.prog == null || this.quadMeshRef == null || registry == null || camPos == null) return;

        double nowHours = this.capi.World.Calendar.TotalHours;
        int seaLevel = this.capi.World.SeaLevel;
        // This is the height above sea level: a camera at Y 100 with sea level 64 gives 36, which
        // MaxRange uses.
        float cameraAltitude = (float)camPos.Y - seaLevel;

        this.prog.Use();
        this.prog.UniformMatrix("projectionMatrix", this.capi.Render.CurrentProjectionMatrix);
        this.prog.UniformMatrix("viewMatrix", this.capi.Render.CameraMatrixOriginf);
        foreach (var info in registry.All.Values)
        {
            if (!info.IsBurning(nowHours)) continue;

            var archetype = BeaconArchetypeData.ByTier[(int)info.Tier];
            // The blip is placed relative to the camera, so far-off positions keep their precision.
            var offset = new Vec3d(
                info.Pos.X + archetype.BlipOffsetX - camPos.X,
                info.Pos.Y + archetype.BlipOffsetY - camPos.Y,
                info.Pos.Z + archetype.BlipOffsetZ - camPos.Z);
            var maxRange = BeaconVisibility.MaxRange(info, seaLevel, cameraAltitude);
            // Brightness is a product of three factors, so any factor of zero makes it zero, and
            // the check below then skips the draw.
            var brightness = FadeNearMaxRange(offset.Length(), maxRange, archetype.FalloffStartFraction)
                * PulseFactor(archetype, info.MechanicalActive, this.capi.ElapsedMilliseconds)
                * BeaconVisibility.DirectionalBeamFactor(info, camPos);
            if (brightness <= 0f) continue;

            this.prog.Uniform("blipOffset", new Vec3f((float)offset.X, (float)offset.Y, (float)offset.Z));
            this.prog.Uniform("blipColor", new Vec3f(archetype.ColorR, archetype.ColorG, archetype.ColorB));
            this.prog.Uniform("blipSize", archetype.BlipSize);
            this.prog.Uniform("brightness", brightness);
            this.capi.Render.RenderMesh(this.quadMeshRef);
        }
        this.prog.Stop();
    }
}
