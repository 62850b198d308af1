using System.Collections.Generic;

/// <summary>
/// The CSV tables shipped with the game. GameSettings.ReLoadLocalResources replaces each field
/// with a freshly loaded list; until then every table is empty.
/// </summary>
public static class LocalResources
{
    public static IdBasedList<SkinInfo> SkinTable = new IdBasedList<SkinInfo>();
    public static List<RandNameInfo> RandomNameTable = new List<RandNameInfo>();
    public static IdBasedList<ErrorInfo> ErrorTable = new IdBasedList<ErrorInfo>();
    public static IdBasedList<GradeInfo> GradeTable = new IdBasedList<GradeInfo>();
    public static List<RegionMapInfo> RegionMap = new List<RegionMapInfo>();
    public static IdBasedList<BulletScreenInfo> BulletScreenTable = new IdBasedList<BulletScreenInfo>();
    public static List<SensitiveWordInfo> SensitiveWordTable = new List<SensitiveWordInfo>();
    public static IdBasedList<GuideInfo> GuideTable = new IdBasedList<GuideInfo>();
}
