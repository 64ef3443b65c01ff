/// <summary>
/// A judgement. Zero (Ignore) means nothing happened; negative values are misses and break the
/// combo; positive values are hits. The bits from 0x10000 up are flags added to a base value:
/// GameplayObject strips 0xC10000 before matching the base value, doubles the score on 0x210000
/// and keeps the combo unchanged on 0x800000.
/// </summary>
internal enum HitResult
{
    Ignore = 0,

    Miss = -1,
    MissHpOnly = -2,
    MissHpOnlyNoCombo = -3,
    MissBemani = -4,
    FruitTickTinyMiss = -5,

    Hit50 = 0x1,
    Hit100 = 0x2,
    Hit300 = 0x4,
    /// <summary>
    /// Added to a Hit300 that closes a combo without a miss: Hit300 | GekiAddition is Hit300g.
    /// </summary>
    GekiAddition = 0x20,
    Hit300g = Hit300 | GekiAddition,
    Hit100k = Hit100 | 0x40,
    Hit300k = Hit300 | 0x40,
    Hit50m = Hit50 | 0x80,
    Hit100m = Hit100 | 0x80,
    Hit300m = Hit300 | 0x80,

    SliderTick = 0x100,
    SliderRepeat = 0x200,
    SliderEnd = 0x300,
    SpinnerSpin = 0x400,
    SpinnerSpinPoints = 0x500,
    SpinnerBonus = 0x600,
    ComboAddition = 0x700,
    FruitTick = 0x800,
    FruitTickTiny = 0x900,
    TaikoDrumRoll = 0xA00,
    TaikoDenDenHit = 0xB00,
    TaikoDenDenComplete = 0xC00,
    BemaniHit50 = 0xD00,
    BemaniHit100 = 0xE00,
    BemaniHit200 = 0xF00,
    BemaniHit300 = 0x1000,
    BemaniHit300g = 0x1100,

    /// <summary>
    /// Both drum halves struck together on a large note: doubles the score.
    /// </summary>
    TaikoLargeHitBoth = 0x10000,

    /// <summary>
    /// The first stroke of a large note; the note stays open for the second.
    /// </summary>
    TaikoLargeHitFirst = 0x400000,

    /// <summary>
    /// The second stroke of a large note: scored again without extending the combo.
    /// </summary>
    TaikoLargeHitSecond = 0x800000,

    /// <summary>
    /// Set on every miss (all negative values carry it), so Perfect can fail on missed ticks too.
    /// </summary>
    TickMiss = 0x40000000
}
