namespace Ragnaroll.Cultivation
{
    /// <summary>Le soin qu'une pousse attend.</summary>
    internal enum CareAction
    {
        None,
        Water,
        Prune
    }
}
