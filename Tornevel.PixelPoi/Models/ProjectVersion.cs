namespace Tornevel.PixelPoi.Models
{
    /// <summary>
    /// Project file format; Project.Upgrade brings V1 and V2 files to V3.
    /// </summary>
    public enum ProjectVersion
    {
        V1,
        V2,
        V3
    }
}
