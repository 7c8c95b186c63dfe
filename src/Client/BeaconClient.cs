/*
 * Creates the registry, then the renderer, then the gaze watcher, which is handed this object.
 * Dispose tears down the renderer and the watcher. The registry holds no resources of its own and
 * only keeps its channel handlers.
 */
namespace Seamarks.Beacon.Client;

using System;
using Vintagestory.API.Client;

// Owns the client-side beacon registry, its blip renderer, and the gaze watcher.
public sealed class BeaconClient : IDisposable
{
    public BeaconClientRegistry Registry { get; }
    public BeaconGazeWatcher GazeWatcher { get; }
    private readonly BeaconBlipRenderer renderer;

    public BeaconClient(SeamarksModSystem modSystem, ICoreClientAPI capi)
    {
        this.Registry = new BeaconClientRegistry(capi);
        this.renderer = new BeaconBlipRenderer(modSystem, capi);
        this.GazeWatcher = new BeaconGazeWatcher(capi, this);
    }

    public void Dispose()
    {
        this.renderer.Dispose();
        this.GazeWatcher.Dispose();
        GC.SuppressFinalize(this);
    }
}
