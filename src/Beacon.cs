/*
 * Two enums with explicit integer values, for beacon tier and plate metal.
 */
namespace Seamarks.Beacon
{
    public enum BeaconTier
    {
        Fire = 0,
        /// <summary>
        /// The client gaze check only considers burning beacons of this tier.
        /// </summary>
        OilLamp = 1,
    }

    public enum PlateMetal
    {
        Gold = 0,
        Silver = 1,
        Electrum = 2,
    }
}
