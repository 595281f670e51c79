namespace Ragnaroll.Core
{
    /// <summary>Langue des textes du mod : celle du jeu, ou une langue imposée.</summary>
    internal enum ModLanguage
    {
        Auto,
        English,
        Francais
    }
}
