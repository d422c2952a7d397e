/// <summary>
/// Groups tuning constants. Being const, their values are compiled into every place that uses them.
/// </summary>
public static class Globals
{
    public const bool BloodEnabled = true;
    public const double PlayerSendCooldown = 0.16;
    public const float ProjectileDisappearanceTimer = 120f;
    public const float ProjectileTimeout = 2f;
    public const float VolumeAmbientTransition = 0.1f;
}
