namespace Ragnaroll.Cultivation
{
    /// <summary>Stade d'affichage d'une pousse, selon sa croissance acquise.</summary>
    internal enum GrowthStage
    {
        Sprout,
        Growing,
        Ripening
    }
}
