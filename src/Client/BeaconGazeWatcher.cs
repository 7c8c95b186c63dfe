using System;
using Seamarks.Beacon;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Seamarks.Beacon.Client
{
    /// <summary>
    /// Client-side gaze check: polls on a game tick whether the local player is looking
    /// at a burning oil-lamp beacon (within range, inside a 45 degree look cone, in the
    /// lamp's beam and with a clear line of sight), and pushes changes to the server via
    /// <see cref="BeaconGazeStatePacket"/>. Stopping is debounced over a few polls.
    /// </summary>
    public sealed class BeaconGazeWatcher : IDisposable
    {
        /// <summary>
        /// Poll period for CheckGaze; with StopDebounceTicks = 3, a stop is reported about 300 ms
        /// after the gaze is lost.
        /// </summary>
        private const int PollIntervalMs = 100;
        private const int StopDebounceTicks = 3;
        private const float MaxRange = 20f;
        private const float GazeAngleDeg = 45f;
        private const double VisibilityStep = 0.25;

        /// <summary>
        /// Cosine of the 45 degree cone limit (about 0.707), computed once so each poll compares a
        /// dot product instead of calling Acos.
        /// </summary>
        private static readonly float GazeMaxAngleCos = MathF.Cos(GazeAngleDeg * MathF.PI / 180f);

        private readonly ICoreClientAPI capi;
        private readonly BeaconClient client;
        private readonly IClientNetworkChannel channel;
        private readonly long listenerId;
        private bool wasGazing;
        private int notGazingStreak;

        public BeaconGazeWatcher(ICoreClientAPI capi, BeaconClient client)
        {
            this.capi = capi;
            this.client = client;
            channel = capi.Network.GetChannel(SeamarksModSystem.ChannelName);
            listenerId = capi.Event.RegisterGameTickListener(CheckGaze, PollIntervalMs);
        }

        /// <summary>
        /// Sends a packet only on a real change: a start is reported on the first hit, a stop only
        /// after StopDebounceTicks consecutive misses.
        /// </summary>
        private void CheckGaze(float dt)
        {
            bool gazing = IsLookingAtLitLantern();
            if (gazing)
            {
                // Any hit resets the miss count, so the misses that trigger a stop must be back to
                // back.
                notGazingStreak = 0;
                if (wasGazing) return;
            }
            else
            {
                if (!wasGazing) return;
                // Only report a stop after several consecutive misses, so a brief
                // glance away doesn't flicker the state.
                notGazingStreak++;
                if (notGazingStreak < StopDebounceTicks) return;
            }

            // Local state and the server are updated together, so wasGazing always matches the
            // last packet sent.
            wasGazing = gazing;
            BeaconGaze.SetGazing(capi.World.Player?.Entity, gazing);
            channel.SendPacket(new BeaconGazeStatePacket { Gazing = gazing });
        }

        private bool IsLookingAtLitLantern()
        {
            EntityPlayer? player = capi.World.Player?.Entity;
            if (player == null) return false;

            var beacons = client.Registry.All;
            // No known beacons means no gaze; the viewing vectors are not built in that case.
            if (beacons.Count == 0) return false;

            Vec3d camPos = player.CameraPos;
            Vec3d eyePos = player.Pos.XYZ.Add(player.LocalEyePos);
            Vec3f viewDir = EntityPos.GetViewVector(capi.Input.MousePitch, capi.Input.MouseYaw);
            double now = capi.World.Calendar.TotalHours;

            foreach (BeaconInfo info in beacons.Values)
            {
                if (info.Tier != BeaconTier.OilLamp) continue;
                if (!info.IsBurning(now)) continue;
                // The first lamp that passes every gate is enough; the rest are not checked.
                if (Evaluate(info, camPos, eyePos, viewDir).Verdict) return true;
            }
            return false;
        }

        // Offset from the camera to the centre of the given block.
        private static Vec3d OffsetFromCamera(BlockPos pos, Vec3d camPos) => new(
            pos.X + 0.5 - camPos.X,
            pos.Y + 0.5 - camPos.Y,
            pos.Z + 0.5 - camPos.Z);

        /// <summary>
        /// Runs the gates in order: range, then look cone, then the directional beam,
        /// then (last, since it's a raymarch) line of sight. Shared by the gaze poll and
        /// the debug description.
        /// </summary>
        private GazeCheck Evaluate(BeaconInfo info, Vec3d camPos, Vec3d eyePos, Vec3f viewDir)
        {
            Vec3d delta = OffsetFromCamera(info.Pos, camPos);
            double distSq = delta.LengthSq();
            double distance = Math.Sqrt(distSq);

            bool withinRange = distSq <= MaxRange * MaxRange;
            // With the camera at the block centre there is no direction to measure, so every gate
            // passes, including range (Inside marks this case); this also avoids dividing by zero.
            if (distance < 1e-6)
            {
                return new GazeCheck(distance, 0, Inside: true, WithinRange: withinRange, WithinCone: true, InBeam: true, HasLineOfSight: true, Verdict: true);
            }

            // viewDir is treated as unit length, so dividing by distance gives the cosine of the
            // angle between the view and the lamp.
            double cosAngle = viewDir.Dot(delta) / distance;
            // Clamped because rounding can push the cosine just past ±1, where Acos returns NaN;
            // this angle is only for the debug text.
            double angleDeg = Math.Acos(Math.Clamp(cosAngle, -1.0, 1.0)) * (180f / MathF.PI);

            bool withinCone = cosAngle >= GazeMaxAngleCos;
            // The beam factor is taken from the eye position, while range and cone are measured
            // from the camera.
            bool inBeam = withinRange && withinCone &&
                          BeaconVisibility.DirectionalBeamFactor(info, eyePos) > 0f;
            // Line of sight last: it's the only gate that walks the voxel grid, so
            // skipping it whenever an earlier cheap gate already fails keeps this poll cheap.
            bool hasLineOfSight = inBeam && HasLineOfSight(camPos, info.Pos);
            bool verdict = inBeam && hasLineOfSight;
            return new GazeCheck(distance, angleDeg, Inside: false, WithinRange: withinRange, WithinCone: withinCone, InBeam: inBeam, HasLineOfSight: hasLineOfSight, Verdict: verdict);
        }

        /// <summary>
        /// Debug text: for the nearest OilLamp beacon known to this client, reports each
        /// gate of the verdict plus the effective range and cone.
        /// </summary>
        public string DescribeNearestLamp()
        {
            EntityPlayer? player = capi.World.Player?.Entity;
            if (player == null) return "No local player entity.";

            BeaconInfo? nearest = null;
            double nearestDistSq = double.MaxValue;
            Vec3d camPos = player.CameraPos;
            foreach (BeaconInfo info in client.Registry.All.Values)
            {
                if (info.Tier != BeaconTier.OilLamp) continue;
                double d = OffsetFromCamera(info.Pos, camPos).LengthSq();
                if (d < nearestDistSq) { nearestDistSq = d; nearest = info; }
            }

            if (nearest == null)
            {
                return $"No OilLamp beacon known to this client (registry has {client.Registry.All.Count} beacon(s) total - server only sends beacons within max range).";
            }

            Vec3d eyePos = player.Pos.XYZ.Add(player.LocalEyePos);
            Vec3f viewDir = EntityPos.GetViewVector(capi.Input.MousePitch, capi.Input.MouseYaw);
            GazeCheck c = Evaluate(nearest, camPos, eyePos, viewDir);
            bool burning = nearest.IsBurning(capi.World.Calendar.TotalHours);

            // The verdict here also requires the lamp to be burning, because the nearest lamp is
            // chosen whether it burns or not.
            return $"Nearest OilLamp @ {nearest.Pos}: " +
                   $"dist={c.DistanceBlocks:0.0}/{MaxRange:0} blocks (ok={c.WithinRange}), " +
                   $"angle={c.AngleDeg:0.0}/{GazeAngleDeg:0} deg (ok={c.WithinCone}), " +
                   $"inBeam={c.InBeam}, lineOfSight={c.HasLineOfSight}, " +
                   $"isBurning={burning}, currentlyGazing={wasGazing}, verdict={c.Verdict && burning}";
        }

        /// <summary>
        /// Voxel raymarch from the camera to the lamp's block centre: any block with a
        /// solid side along the way blocks the line of sight.
        /// </summary>
        private bool HasLineOfSight(Vec3d camPos, BlockPos beaconPos)
        {
            double dx = beaconPos.X + 0.5 - camPos.X;
            double dy = beaconPos.Y + 0.5 - camPos.Y;
            double dz = beaconPos.Z + 0.5 - camPos.Z;
            double length = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (length < 1e-6) return true;

            // One sample every 0.25 blocks; a 10-block ray gives 40 steps and samples steps 1 to
            // 39, so the end point at the lamp centre is never sampled.
            int steps = (int)(length / VisibilityStep);
            var accessor = capi.World.BlockAccessor;
            var sample = new BlockPos(beaconPos.dimension);

            // Start at step 1, not step 0: the sample at the camera itself is skipped.
            for (int step = 1; step < steps; step++)
            {
                // t is the fraction of the ray covered: step × 0.25 / length.
                double t = step * VisibilityStep / length;
                int x = (int)Math.Floor(camPos.X + dx * t);
                int y = (int)Math.Floor(camPos.Y + dy * t);
                int z = (int)Math.Floor(camPos.Z + dz * t);
                sample.Set(x, y, z);

                // Skip the lantern's own block - it's the thing being looked at.
                if (sample.X == beaconPos.X && sample.Y == beaconPos.Y && sample.Z == beaconPos.Z) continue;

                Block block = accessor.GetBlock(sample);
                // A block with any solid side blocks the view, even if its other sides are open.
                if (block.SideSolid.Any) return false;
            }
            return true;
        }

        public void Dispose()
        {
            // Stops the polling; until this runs the tick listener keeps a reference to this
            // watcher.
            capi.Event.UnregisterGameTickListener(listenerId);
            GC.SuppressFinalize(this);
        }

        private readonly record struct GazeCheck(
            double DistanceBlocks,
            double AngleDeg,
            bool Inside,
            bool WithinRange,
            bool WithinCone,
            bool InBeam,
            bool HasLineOfSight,
            bool Verdict);
    }
}
