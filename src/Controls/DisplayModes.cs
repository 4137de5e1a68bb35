namespace NGPR.Controls
{
    /// <summary>The number of filter tiles the resize page shows (its SelectedView).</summary>
    public enum DisplayModes
    {
        Single = 1,
        Double = 2,
        Quadruple = 4
    }
}
