namespace Ragnaroll.Content
{
    /// <summary>Famille botanique d'une variété ; son nom en minuscules nomme ses modèles.</summary>
    internal enum Family
    {
        Indica,
        Sativa,
        Ruderalis,
        Cbd
    }
}
