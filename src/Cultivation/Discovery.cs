namespace Ragnaroll.Cultivation
{
    /// <summary>Ce que le joueur sait d'une variété, pour la collection.</summary>
    internal enum Discovery
    {
        Unknown,
        Seen,
        Grown
    }
}
