using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Seamarks.Beacon;

/// <summary>
/// Eye-shield arm pose played while a player gazes at an oil-lamp beacon. The animation is
/// registered with a first-person variant.
/// </summary>
public static class BeaconGaze
{
    /// <summary>
    /// This one code serves as the animation code, the animation name and the key used to stop it.
    /// </summary>
    public const string EyeShieldAnimationCode = "seamarks-lampglare";

    /// <summary>
    /// Built once with Init() and reused for every entity. Additive blending on the right arm only,
    /// so the pose layers over whatever the player is already doing.
    /// </summary>
    private static readonly AnimationMetaData GazeAnim = new AnimationMetaData()
    {
        Code = EyeShieldAnimationCode,
        Animation = EyeShieldAnimationCode,
        BlendMode = EnumAnimationBlendMode.Add,
        EaseInSpeed = 1f,
        ElementWeight = new()
        {
            { "UpperArmR", 40 },
            { "LowerArmR", 40 }
        },
        ElementBlendMode = new()
        {
            { "UpperArmR", EnumAnimationBlendMode.AddAverage },
            { "LowerArmR", EnumAnimationBlendMode.AddAverage },
        },
        WithFpVariant = true,
    }.Init();

    /// <summary>Starts or stops the eye-shield animation on the entity. Does nothing for a null
    /// entity or one without an animation manager.</summary>
    public static void SetGazing(Entity? entity, bool gazing)
    {
        if (entity?.AnimManager is not { } animManager) return;

        // The same call serves both sides: the server handler passes the value received from the
        // client.
        if (gazing) animManager.StartAnimation(GazeAnim);
        else animManager.StopAnimation(EyeShieldAnimationCode);
    }
}
