/*
 * Plain data rows for the local tables: skins, errors, grades, random names, sensitive words,
 * regions, bullet-screen lines and guides, most keyed through IdBased. InGameSceneMP looks error
 * rows up by code and shows their Error text, and SlitherMP falls back to the skin table's first
 * row Id when a skin id is unknown.
 */
using UnityEngine;

public class SkinInfo : IdBased
{
    public string Name;
    public int[] SkinIndexArray;
    public int[] SkinCountArray;
    public int[] GlowIndexArray;
    public int[] GlowCountArray;
    public int HeadIndex;
    public int TailIndex;
    public int ShadowIndex;
    public string HeadSpritePath;
}

public class ErrorInfo : IdBased
{
    public string Error;
    public bool CanReLogin;
}

public class GradeInfo : IdBased
{
    public string Name;
    public string Icon;
    public int[] Star;
    public string LevelUpRule;
    public Color Color;
}

public class RandNameInfo
{
    public string Name;
}

public class SensitiveWordInfo
{
    public string Name;
}

public class RegionMapInfo
{
    public int Type;
    public string Id;
    public string Name;
}

public class BulletScreenInfo : IdBased
{
    public string Content;
    public string ContentOther;
}

public class GuideInfo : IdBased
{
    public string Name;
    public string FlagName;
    public string ExchangeCode;
    public string SceneName;
}
