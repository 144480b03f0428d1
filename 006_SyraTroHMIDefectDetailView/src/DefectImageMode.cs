namespace SyraTro.HMI.DefectDetailView
{
    /// <summary>
    /// Which image a detail view shows: the defect's own or its reference image.
    /// </summary>
    public enum DefectImageMode
    {
        Defect,
        Reference
    }
}
