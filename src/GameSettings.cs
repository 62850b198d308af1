/*
 * Holds global settings as a single persistent object: inspector-set table assets and sizes,
 * player options saved in PlayerPrefs, texture atlas layout and name validation. Awake keeps the
 * first instance, loads localization, builds the atlas layout for skin and glow textures and reads
 * saved options. ReLoadLocalResources parses the CSV tables into LocalResources, which
 * ContainsSensitiveWords and ValidateName rely on. SavePlayerSettings writes each option and fires
 * its change callback only when the stored value differs. TransformUV maps a texture-local UV into
 * one cell of an atlas grid.
 */
using UnityEngine;

/// <summary>
/// 游戏设定
/// </summary>
public class GameSettings : MonoBehaviour
{
    /// <summary>
    /// Edge length of one skin cell, in the same units as m_SkinTexSize; together they set the grid
    /// that Awake builds.
    /// </summary>
    [Header("皮肤UV大小")]
    public int m_SkinUnitSize = 128;

    [Header("皮肤纹理大小")]
    public int m_SkinTexSize;

    [Header("皮肤表格")]
    public DynamicTextAsset m_SkinTable = null;

    [Header("陌生人名")]
    public DynamicTextAsset m_RandomNameTable = null;

    [Header("错误码表")]
    public DynamicTextAsset m_ErrorTable = null;

    [Header("段位表")]
    public DynamicTextAsset m_GradeTable = null;

    [Header("本地化表")]
    public DynamicTextAsset m_LocalizationTable = null;

    [Header("节点地区表")]
    public DynamicTextAsset m_RegionMap = null;

    [Header("游戏评价表")]
    public DynamicTextAsset m_BulletScreenTable = null;

    [Header("敏感字符表")]
    public DynamicTextAsset m_SensitiveWords = null;

    [Header("发光UV大小")]
    public int m_GlowUnitSize = 128;

    [Header("发光纹理大小")]
    public int m_GlowTexSize;

    [Header("引导表")]
    public DynamicTextAsset m_GuideTable = null;

    [Header("手机号位数")]
    public int m_PhoneDigit = 11;

    [Header("验证码位数")]
    public int m_PhoneAuthDigit = 4;

    [Header("最小密码位数")]
    public int m_MinPasswordDigit = 6;

    [Header("照片压缩质量")]
    public int m_PhotoQuality = 85;

    [Header("照片最大分辨率")]
    public int m_PhotoMaxResolution = 800;

    [Header("照片预览分辨率")]
    public int m_PhotoPreviewResolution = 100;

    /// <summary>
    /// 音量
    /// </summary>
    public float SoundVolume = 1;

    /// <summary>
    /// 背景音乐开关
    /// </summary>
    public bool MusicEnable = true;

    /// <summary>
    /// 高画质开关
    /// </summary>
    public bool GraphicsQuality;

    /// <summary>
    /// 单手模式开关
    /// </summary>
    public bool HandStatus;

    /// <summary>
    /// 弹幕开关
    /// </summary>
    public bool BulletScreenStatus = true;

    /// <summary>
    /// Voice chat toggle, read by EnterMainGame when it builds the login message and persisted like
    /// the other toggles.
    /// </summary>
    public bool VoiceChatStatus = true;

    /// <summary>
    /// 转向输入方式
    /// </summary>
    public SwiperInputType SwiperType;

    /// <summary>
    /// Atlas grid layout expressed in UV units, derived once per texture type from its size, cell
    /// size and padding.
    /// </summary>
    class TexInfo
    {
        /// <summary>
        /// 列数
        /// </summary>
        public int SkinColumn;

        /// <summary>
        /// UV缩放比率
        /// </summary>
        public Vector2 SkinUVScale;

        /// <summary>
        /// 图片之间的间距
        /// </summary>
        public Vector2 Padding;

        public TexInfo(int size, int unitSize, int padding)
        {
            // size / (unitSize + padding) is already integer division, so the column count is
            // rounded down: 1024 / (128 + 2) gives 7 columns.
            SkinColumn = Mathf.FloorToInt(size / (unitSize + padding));

            // One cell and one gap as fractions of the texture, for example 128/1024 = 0.125 and
            // 2/1024 ≈ 0.00195; both axes use the same value because the texture is treated as
            // square.
            SkinUVScale = new Vector2((float)unitSize / size, (float)unitSize / size);
            Padding = new Vector2((float)padding / size, (float)padding / size);
        }
    }

    /// <summary>
    /// 纹理类型
    /// </summary>
    public enum TexType
    {
        /// <summary>
        /// 皮肤纹理
        /// </summary>
        Skin,

        /// <summary>
        /// 发光纹理
        /// </summary>
        Glow,
    }

    /// <summary>
    /// Indexed by (int)TexType, so Skin uses slot 0 and Glow uses slot 1; Awake fills both slots.
    /// </summary>
    TexInfo[] TexInfos = new TexInfo[2];

    /// <summary>
    /// 音乐更改
    /// </summary>
    public Delegates.VoidCallback OnMusicChanged;

    /// <summary>
    /// 转向操作更改
    /// </summary>
    public Delegates.VoidCallback OnSwiperChanged;

    /// <summary>
    /// 高画质更改
    /// </summary>
    public Delegates.VoidCallback OnGraphicsQualityChanged;

    /// <summary>
    /// 手势更改
    /// </summary>
    public Delegates.VoidCallback OnHandStatusChanged;

    /// <summary>
    /// 弹幕更改
    /// </summary>
    public Delegates.VoidCallback OnBulletScreenChanged;

    /// <summary>
    /// 语音聊天更改
    /// </summary>
    public Delegates.VoidCallback OnVoiceChatChanged;

    /// <summary>
    /// 单例
    /// </summary>
    public static GameSettings Inst;

    void Awake()
    {
        // Keeps the first instance: any later copy destroys its own GameObject and returns before
        // it touches Inst or any settings.
        if (Inst != null)
        {
            Destroy(gameObject);

            return;
        }

        Inst = this;

        // Invariant culture makes number parsing and formatting on this thread the same whatever
        // the device locale is.
        System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

        // Localization is loaded here, ahead of the other tables, so UI strings are available as
        // soon as this object wakes.
        ReLoadLocalization();

        if (Application.isPlaying)
        {
            DontDestroyOnLoad(this);
        }

        // Padding is fixed at 2 for both atlases; these entries must exist before TransformUV is
        // called.
        TexInfos[(int)TexType.Skin] = new TexInfo(m_SkinTexSize, m_SkinUnitSize, 2);
        TexInfos[(int)TexType.Glow] = new TexInfo(m_GlowTexSize, m_GlowUnitSize, 2);

        // 让设备不关机
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Applies the current SoundVolume field; volume is not read from PlayerPrefs.
        AudioListener.volume = SoundVolume;

        LoadPlayerSettings();
    }

    void LoadPlayerSettings()
    {
        // Each saved value defaults to the field's current inspector value when its key is
        // missing, and any positive integer reads as true.
        MusicEnable = (PlayerPrefs.GetInt("MusicEnable", MusicEnable ? 1 : 0) > 0) && true;
        GraphicsQuality = (PlayerPrefs.GetInt("GraphicsQuality", GraphicsQuality ? 1 : 0) > 0) && true;
        HandStatus = (PlayerPrefs.GetInt("HandStatus", HandStatus ? 1 : 0) > 0) && true;
        BulletScreenStatus = (PlayerPrefs.GetInt("BulletScreenStatus", BulletScreenStatus ? 1 : 0) > 0) && true;
        VoiceChatStatus = (PlayerPrefs.GetInt("VoiceChatStatus", VoiceChatStatus ? 1 : 0) > 0) && true;

        SwiperType = (SwiperInputType)PlayerPrefs.GetInt("SwiperType", (int)SwiperType);

        // Writing every value back makes sure each key exists, so the comparison in SetSetting,
        // where GetInt gives 0 for a missing key, checks against a real stored value.
        PlayerPrefs.SetInt("MusicEnable", MusicEnable ? 1 : 0);
        PlayerPrefs.SetInt("GraphicsQuality", GraphicsQuality ? 1 : 0);
        PlayerPrefs.SetInt("HandStatus", HandStatus ? 1 : 0);
        PlayerPrefs.SetInt("BulletScreenStatus", BulletScreenStatus ? 1 : 0);
        PlayerPrefs.SetInt("VoiceChatStatus", VoiceChatStatus ? 1 : 0);
        PlayerPrefs.SetInt("SwiperType", (int)SwiperType);
    }

    /// <summary>
    /// 本地化进度
    /// </summary>
    void ReLoadLocalization()
    {
        // 本地化进度
        CSVReader.LoadCSVObjectStatic<Localization>(m_LocalizationTable.Serialized);
    }

    /// <summary>
    /// 重新加载本地资源
    /// </summary>
    public void ReLoadLocalResources()
    {
        // 本地化进度
        ReLoadLocalization();

        // 皮肤表
        CSVReader.LoadCSVTable(m_SkinTable.Serialized, out LocalResources.SkinTable, 1);

        // 陌生人名字
        CSVReader.LoadCSVTable(m_RandomNameTable.Serialized, out LocalResources.RandomNameTable, 0);

        // 错误码表
        CSVReader.LoadCSVTable(m_ErrorTable.Serialized, out LocalResources.ErrorTable, 0);

        // 段位表
        CSVReader.LoadCSVTable(m_GradeTable.Serialized, out LocalResources.GradeTable, 0);

        // 节点地区表
        CSVReader.LoadCSVTable(m_RegionMap.Serialized, out LocalResources.RegionMap, 1);

        // 游戏评价表
        CSVReader.LoadCSVTable(m_BulletScreenTable.Serialized, out LocalResources.BulletScreenTable, 0);

        // 敏感词表
        CSVReader.LoadCSVTable(m_SensitiveWords.Serialized, out LocalResources.SensitiveWordTable, 0);

        // 引导表
        CSVReader.LoadCSVTable(m_GuideTable.Serialized, out LocalResources.GuideTable, 0);
    }

    /// <summary>
    /// 保存设置
    /// </summary>
    public void SavePlayerSettings()
    {
        // Each call compares against the stored value, so only changed settings fire their
        // callback; turning music off writes 0 over 1 and then invokes OnMusicChanged.
        SetSetting("MusicEnable", MusicEnable ? 1 : 0, OnMusicChanged);
        SetSetting("GraphicsQuality", GraphicsQuality ? 1 : 0, OnGraphicsQualityChanged);
        SetSetting("HandStatus", HandStatus ? 1 : 0, OnHandStatusChanged);
        SetSetting("BulletScreenStatus", BulletScreenStatus ? 1 : 0, OnBulletScreenChanged);
        SetSetting("VoiceChatStatus", VoiceChatStatus ? 1 : 0, OnVoiceChatChanged);
        SetSetting("SwiperType", (int)SwiperType, OnSwiperChanged);

        // Writes all modified preferences to disk now instead of leaving that until the
        // application quits.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 变换纹理
    /// </summary>
    public Vector2 TransformUV(TexType type, int index, Vector2 uv)
    {
        TexInfo tex = TexInfos[(int)type];

        Vector2 offset = new Vector2();

        // Cells are numbered row by row: with 7 columns, index 9 is column 2, row 1, which gives
        // offset x = 2 × (0.125 + 0.00195) ≈ 0.254 and y ≈ 0.127.
        offset.x = (index % tex.SkinColumn) * (tex.SkinUVScale.x + tex.Padding.x);

        offset.y = (index / tex.SkinColumn) * (tex.SkinUVScale.y + tex.Padding.y);

        // The incoming UV is combined with the cell scale via MathUtility.Mul and then shifted by
        // the cell's offset.
        uv = MathUtility.Mul(uv, tex.SkinUVScale) + offset;

        // Direct3D需要修正纵向坐标
        uv.y = 1 - uv.y;

        return uv;
    }

    /// <summary>
    /// 验证名字
    /// </summary>
    public bool ValidateName(string name)
    {
        // The checks run in order, and each failure shows its own tip and returns false: missing
        // name, shorter than 2 characters, over 12 by the ASCII-based length measure, then
        // sensitive words.
        if (string.IsNullOrEmpty(name))
        {
            UILobby.Current.ShowTips(Localization.TipsInvalidName);

            return false;
        }
        else if (name.Length < 2)
        {
            UILobby.Current.ShowTips(Localization.TipsNameTooShort);

            return false;
        }
        else if (MathUtility.CalculateStringLengthInAscii(name) > 12)
        {
            UILobby.Current.ShowTips(Localization.TipsNameTooLong);

            return false;
        }
        else if (Inst.ContainsSensitiveWords(name))
        {
            UILobby.Current.ShowTips(Localization.TipsContainsSensitiveWord);

            return false;
        }

        return true;
    }

    /// <summary>
    /// 检测敏感字
    /// </summary>
    public bool ContainsSensitiveWords(string text)
    {
        // Case-sensitive substring match against every table entry; entries are trimmed and blank
        // ones skipped, because every string contains the empty string. The sensitive-word table
        // must already be loaded by ReLoadLocalResources.
        for (int i = 0; i < LocalResources.SensitiveWordTable.Count; i++)
        {
            string sensitiveWord = LocalResources.SensitiveWordTable[i].Name.Trim();

            if (!string.IsNullOrEmpty(sensitiveWord) && text.Contains(sensitiveWord))
            {
                return true;
            }
        }

        return false;
    }

    void SetSetting(string key, int value, Delegates.VoidCallback cb)
    {
        // GetInt gives 0 for a missing key; the callback fires only on a change, and only after
        // the new value has been stored.
        if (PlayerPrefs.GetInt(key) != value)
        {
            PlayerPrefs.SetInt(key, value);
            if (cb != null)
            {
                cb();
            }
        }
    }
}
