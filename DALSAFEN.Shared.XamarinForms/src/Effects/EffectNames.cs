namespace DALSAFEN.Shared.XamarinForms.Effects
{
    /// <summary>
    /// Resolution group of this library's effects: a platform registers "DALSAFEN.&lt;EffectClassName&gt;".
    /// </summary>
    internal static class EffectNames
    {
        public const string Group = "DALSAFEN";
    }
}
