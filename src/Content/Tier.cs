namespace Ragnaroll.Content
{
    /// <summary>
    /// Palier de qualité d'une tête ou d'un joint, porté par <c>ItemData.m_quality</c> (1-4).
    /// </summary>
    internal enum Tier
    {
        Poor = 1,
        Common = 2,
        Superior = 3,
        Legendary = 4
    }
}
