using Seamarks.Beacon.Server;
using Vintagestory.API.Common;

namespace Seamarks.Beacon;

/// <summary>
/// A beacon in the world. Its state lives in the server's registry, the source of truth that the
/// server saves and syncs; every change here is an Upsert.
/// </summary>
public class BlockEntityBeacon : BlockEntity
{
    private BeaconRegistry? registry;
    private BeaconInfo? info;

    /// <summary>
    /// Takes the beacon back from the registry where it is known there (after a restart), else starts
    /// a new one of the tier that the block's type variant names.
    /// </summary>
    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        this.registry = api.ModLoader.GetModSystem<SeamarksModSystem>().Server?.Registry;
        if (this.registry == null) return;

        if (!this.registry.TryGet(this.Pos, out var known))
        {
            known = new BeaconInfo
            {
                Pos = this.Pos,
                Tier = BeaconArchetypeData.TierFromVariantCode(this.Block.Variant["type"]),
            };
            this.registry.Upsert(known);
        }
        this.info = known;
    }

    public override void OnBlockRemoved() => this.registry?.Remove(this.Pos);

    /// <summary>
    /// Right-click with what the player holds: an igniter lights, a metal plate is added, fuel is
    /// taken. Each item taken leaves the player's hand. False where nothing was done.
    /// </summary>
    public bool OnInteract(IPlayer byPlayer)
    {
        var slot = byPlayer.Entity.RightHandItemSlot;
        if (this.info == null || slot.Itemstack is not { } stack) return false;

        string path = stack.Collectible.Code.Path;
        if (path.StartsWith("firestarter") || path.StartsWith("torch")) return this.TryIgnite();

        bool taken = path.StartsWith("metalplate-") ? this.TryAddPlate(path["metalplate-".Length..]) : this.TryAddFuel(stack);
        if (taken) slot.TakeOut(1);
        return taken;
    }

    /// <summary>Fuel left: what burns on while lit, all that is held while unlit, none once burnt out.</summary>
    private float FuelHoursHeld(double nowTotalHours)
    {
        if (this.info!.IgnitedAtTotalHours < 0) return this.info.FuelHoursAtIgnition;
        return MathF.Max(0f, this.info.FuelHoursAtIgnition - (float)(nowTotalHours - this.info.IgnitedAtTotalHours));
    }

    private bool TryIgnite()
    {
        double now = this.Api.World.Calendar.TotalHours;
        float fuel = this.FuelHoursHeld(now);
        if (fuel <= 0f || this.info!.IsBurning(now)) return false;

        this.info.IgnitedAtTotalHours = now;
        this.info.FuelHoursAtIgnition = fuel;
        this.registry!.Upsert(this.info);
        return true;
    }

    /// <summary>
    /// One combustible item where the tier burns held items, or one litre of its liquid fuel, never
    /// past MaxFuelHours. While burning, the new fuel joins what is left and ignition restarts now.
    /// </summary>
    private bool TryAddFuel(ItemStack stack)
    {
        var archetype = BeaconArchetypeData.ByTier[(int)this.info!.Tier];
        float hours = archetype.AcceptsHeldItemFuel ? archetype.SolidFuelHours(stack)
            : archetype.AcceptsFuel(stack) ? archetype.FuelHoursPerLitre
            : 0f;
        double now = this.Api.World.Calendar.TotalHours;
        float held = this.FuelHoursHeld(now);
        if (hours <= 0f || held >= archetype.MaxFuelHours) return false;

        this.info.IgnitedAtTotalHours = this.info.IsBurning(now) ? now : -1;
        this.info.FuelHoursAtIgnition = MathF.Min(held + hours, archetype.MaxFuelHours);
        this.registry!.Upsert(this.info);
        return true;
    }

    /// <summary>One more plate, up to the tier's MaxPlates, all of one metal.</summary>
    private bool TryAddPlate(string metalName)
    {
        var archetype = BeaconArchetypeData.ByTier[(int)this.info!.Tier];
        if (!Enum.TryParse(metalName, ignoreCase: true, out PlateMetal metal)
            || !archetype.SupportsPlates
            || this.info.PlateCount >= archetype.MaxPlates
            || (this.info.PlateCount > 0 && this.info.PlateMetal != metal))
        {
            return false;
        }

        this.info.PlateMetal = metal;
        this.info.PlateCount++;
        this.registry!.Upsert(this.info);
        return true;
    }

    /// <summary>A prism set on top beams the way the placing player faced; removing it clears it.
    /// False where the tier takes no prism.</summary>
    public bool SetPrism(bool hasPrism, float headingRad)
    {
        if (this.info == null || !BeaconArchetypeData.ByTier[(int)this.info.Tier].SupportsPrism) return false;

        this.info.HasPrism = hasPrism;
        if (hasPrism) this.info.HeadingRad = headingRad;
        this.registry!.Upsert(this.info);
        return true;
    }

    public void ToggleMechanical()
    {
        if (this.info == null) return;
        this.info.MechanicalActive = !this.info.MechanicalActive;
        this.registry!.Upsert(this.info);
    }
}
