// Stands in for the game server's HTTP API: an in-memory store (accounts, players, follows, photos,
// flowers, storage flags, exchange codes) and one handler per msg_id that the client sends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace GameServer
{
    using GameMessages;

    /// <summary>Error codes; ErrorTable.csv names each one.</summary>
    public static class Err
    {
        public const int BadLogin = 1001, BadCode = 1002, NoMoney = 1003, SkinOwned = 1004, BadExchangeCode = 1005,
            Session = 1006, NameTaken = 1007, NoItem = 1008, NoPlayer = 1009, CodeUsed = 1010, PhoneBound = 1011,
            UnknownMsg = 1012, SkinNotOwned = 1013;
    }

    public class Fail : Exception
    {
        public int Code;
        public Fail(int code, string message) : base(message) { Code = code; }
    }

    /// <summary>An account and its player (one each).</summary>
    public class Player
    {
        public uint Role;
        public int PfID;
        public string OpenID, OpenKey, LoginKey, AuthKey, GameAuthKey, Name, Password = "", Phone = "", Icon = "", Ip = "0.0.0.0";
        public int Sex, Age = 18, Grade = 1, Gold, Diamonds, Coupons, Score, Kills, MaxKill, Champions, Trophies;
        public int RenameFreeUntil, NewFans, NewFlowers, ShareToday, ShareAll, LastSeen, Skin;
        public bool InGame, SeasonShown;
        public PlayerSummaryInfo Result;   // the last match's, kept by the match server until 30003 gives its rewards
        public Dictionary<int, int> Skins = new Dictionary<int, int>();          // skin id -> expiry stamp (-1 never)
        public Dictionary<uint, int> FlowersFrom = new Dictionary<uint, int>();  // sender -> count
        public Dictionary<string, string> Storage = new Dictionary<string, string>();
        public HashSet<string> UsedCodes = new HashSet<string>();
    }

    public class Photo
    {
        public int Id, Review;
        public uint Owner;
        public string Sign;
        public bool Done;
        public byte[] Icon, Full;
    }

    /// <summary>JSON as the client writes and reads it: public fields only (Unity's rules).</summary>
    public static class Json
    {
        /// <summary>
        /// Field names are matched regardless of case here, unlike Unity's JsonUtility, which
        /// matches them exactly.
        /// </summary>
        static readonly JsonSerializerOptions Opts = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            PropertyNameCaseInsensitive = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        };

        static void FieldsOnly(JsonTypeInfo ti)
        {
            if (ti.Kind != JsonTypeInfoKind.Object || ti.Type.Namespace != "GameMessages")
                return;
            // Only public fields reach this list, because IncludeFields adds no private ones, so a
            // private field marked [SerializeField] is neither read nor written here, unlike
            // Unity's JsonUtility, which handles such fields.
            for (int i = ti.Properties.Count - 1; i >= 0; i--)
                if (!(ti.Properties[i].AttributeProvider is FieldInfo))
                    ti.Properties.RemoveAt(i);
            // Request field initialisers read the client's login state, so no constructor runs here.
            if (!ti.Type.IsAbstract)
                ti.CreateObject = () => RuntimeHelpers.GetUninitializedObject(ti.Type);
        }

        public static T Read<T>(string json) { return JsonSerializer.Deserialize<T>(string.IsNullOrEmpty(json) ? "{}" : json, Opts); }

        public static string Write(object o) { Fill(o); return JsonSerializer.Serialize(o, o.GetType(), Opts); }

        /// <summary>Null strings, arrays and serializable objects become empty ones, as JsonUtility writes them.</summary>
        static void Fill(object o)
        {
            foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type t = f.FieldType;
                object v = f.GetValue(o);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false)) v = Activator.CreateInstance(t);
                    f.SetValue(o, v);
                }
                if (v is string[] sa)
                    for (int i = 0; i < sa.Length; i++) sa[i] = sa[i] ?? "";
                else if (v is Array a && !t.GetElementType().IsPrimitive)
                    foreach (object e in a) { if (e != null) Fill(e); }
                else if (v != null && t.IsClass && t != typeof(string))
                    Fill(v);
            }
        }
    }

    public class Store
    {
        readonly Server m_Server;
        ServerSettings S { get { return m_Server.Settings; } }
        public Dictionary<uint, Player> Players = new Dictionary<uint, Player>();
        public List<(uint From, uint To)> Follows = new List<(uint From, uint To)>();   // in the order made
        public Dictionary<string, string> PhoneCodes = new Dictionary<string, string>(); // phone -> code handed out
        public Dictionary<int, Photo> Photos = new Dictionary<int, Photo>();
        public List<string> Advices = new List<string>();
        public Dictionary<string, int[]> ExchangeCodes = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase)
        {
            // coin, diamond, coupon; the GUIDE-* codes are the GuideTable's.
            ["GUIDE-BASIC"] = new[] { 100, 0, 0 }, ["GUIDE-GROW"] = new[] { 200, 10, 0 }, ["WELCOME"] = new[] { 500, 20, 5 },
        };
        public List<SkinStoreItemInfo> SkinsOnSale = new List<SkinStoreItemInfo>
        {
            Sale(2, 500, 0, 0, 4), Sale(3, 0, 50, 0, 3), Sale(4, 0, 0, 10, 2), Sale(5, 300, 0, 0, 1, 7 * 86400),
        };
        uint m_NextRole = 10001;
        int m_NextPhoto = 1;

        public Store(Server server)
        {
            m_Server = server;
            if (S.SeedPlayers)
                Seed();
        }

        static SkinStoreItemInfo Sale(int id, int coin, int diamond, int coupon, int priority, int expiredTime = -1)
        {
            return new SkinStoreItemInfo { skinID = id, costCoin = coin, costDiamond = diamond, costCoupon = coupon, showPriority = priority, expiredTime = expiredTime };
        }

        /// <summary>Accounts for tests and manual runs: Alice/secret1, Bob/secret2, Carol/secret3.</summary>
        void Seed()
        {
            Player a = NewOfficial("Alice", "secret1", "13800000001"), b = NewOfficial("Bob", "secret2", "13800000002"), c = NewOfficial("Carol", "secret3", "13800000003");
            a.Sex = 1; a.Age = 22; a.Grade = 6; a.Score = 320; a.Kills = 12; a.MaxKill = 4; a.Champions = 3; a.Trophies = 15; a.Ip = "10.0.0.2";
            b.Age = 25; b.Grade = 3; b.Score = 180; b.Kills = 30; b.MaxKill = 6; b.Champions = 1; b.Trophies = 8; b.Ip = "10.0.0.3";
            c.Sex = 1; c.Age = 19; c.Grade = 2; c.Score = 90; c.Kills = 5; c.MaxKill = 2; c.Trophies = 3; c.Ip = "10.0.0.4";
            Follows.Add((a.Role, b.Role)); Follows.Add((b.Role, a.Role)); Follows.Add((c.Role, a.Role));
            a.FlowersFrom[b.Role] = 2;
        }

        public static int Now { get { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }
        static string Token() { return Guid.NewGuid().ToString("N"); }
        static string Hash(string password) { return MathUtility.SHA1Encode(password ?? ""); }

        Player NewPlayer(int pfID, string openID, string name = null)
        {
            uint role = m_NextRole++;
            var p = new Player
            {
                Role = role, PfID = pfID, OpenID = openID ?? "open" + role, OpenKey = Token(), LoginKey = Token(), Name = name ?? "Guest" + role,
                Gold = S.StartGold, Diamonds = S.StartDiamonds, Coupons = S.StartCoupons, Skin = S.DefaultSkin, RenameFreeUntil = Now + S.FreeRenameSeconds,
            };
            p.Skins[S.DefaultSkin] = -1;
            Players[role] = p;
            return p;
        }

        Player NewOfficial(string name, string password, string phone)
        {
            Player p = NewPlayer((int)PlatformID.Official, null, name);
            p.Password = Hash(password);
            p.Phone = phone;
            return p;
        }

        Player Get(uint role)
        {
            Player p;
            if (!Players.TryGetValue(role, out p)) throw new Fail(Err.NoPlayer, "no player " + role);
            return p;
        }

        /// <summary>The sender of a 300xx request, checked by its role and auth key.</summary>
        Player Me<T>(HttpRequestCommon<T> q) where T : HttpResponseBase
        {
            Player p;
            if (!Players.TryGetValue(q.roleID, out p) || p.AuthKey == null || p.AuthKey != q.authKey)
                throw new Fail(Err.Session, "not logged in");
            p.LastSeen = Now;
            return p;
        }

        Player ByPhone(string phone) { return Players.Values.FirstOrDefault(x => x.Phone.Length > 0 && x.Phone == phone); }

        void CheckCode(string phone, string code)
        {
            string c;
            if (string.IsNullOrEmpty(phone) || !PhoneCodes.TryGetValue(phone, out c) || c != code)
                throw new Fail(Err.BadCode, "code not requested or wrong");
        }

        static bool Owns(Player p, int skin)
        {
            int e;
            return p.Skins.TryGetValue(skin, out e) && (e < 0 || e > Now);
        }

        IEnumerable<uint> FollowsOf(uint role) { return Follows.Where(f => f.From == role).Select(f => f.To); }
        IEnumerable<uint> FansOf(uint role) { return Follows.Where(f => f.To == role).Select(f => f.From).Reverse(); }
        bool IsFollowing(uint from, uint to) { return Follows.Contains((from, to)); }

        /// <summary>1-based inclusive range, a start below 1 read as 1.</summary>
        static IEnumerable<T> Page<T>(IEnumerable<T> list, int start, int end)
        {
            int s = Math.Max(start, 1);
            return list.Skip(s - 1).Take(Math.Max(0, end - s + 1));
        }

        static PlayerPublicInfo Pub(Player p)
        {
            return new PlayerPublicInfo { accountName = p.Name, ip = p.Ip, iconURL = p.Icon, sex = p.Sex, age = p.Age, grade = p.Grade };
        }

        // Ranks: the kind is read from the RankType name; day, week and all-time lists are the same.
        static readonly string[] Kinds = { "LENGTH", "KILL", "CHAMPING", "FANS", "FLOWER", "GRADE_CUP", "GRADE" };
        static string Kind(int rankType)
        {
            string n = Enum.GetName(typeof(RankType), rankType) ?? "";
            return Kinds.FirstOrDefault(k => n.StartsWith(k)) ?? "LENGTH";
        }

        int Stat(Player p, string kind)
        {
            switch (kind)
            {
                case "KILL": return p.Kills;
                case "CHAMPING": return p.Champions;
                case "FANS": return FansOf(p.Role).Count();
                case "FLOWER": return p.FlowersFrom.Values.Sum();
                case "GRADE_CUP": return p.Trophies;
                case "GRADE": return p.Grade;
                default: return p.Score;
            }
        }

        static int Stat2(Player p, string kind) { return kind == "KILL" ? p.MaxKill : kind == "CHAMPING" ? p.Kills : 0; }

        List<Player> Ranked(string kind)
        {
            return Players.Values.Where(p => Stat(p, kind) > 0).OrderByDescending(p => Stat(p, kind)).ThenBy(p => p.Role).ToList();
        }

        int RankOf(Player p, string kind) { return Ranked(kind).IndexOf(p) + 1; }

        HttpResponsePlayerInfo Info(Player p)
        {
            int now = Now, exp;
            return new HttpResponsePlayerInfo
            {
                publicInfo = Pub(p), phone = p.Phone, gold = p.Gold, diamonds = p.Diamonds, coupons = p.Coupons,
                gradeRank = RankOf(p, "GRADE"), trophyCount = p.Trophies, trophyRank = RankOf(p, "GRADE_CUP"),
                historyScore = p.Score, scoreRank = RankOf(p, "LENGTH"), killCount = p.Kills, killRank = RankOf(p, "KILL"),
                maxContinueKill = p.MaxKill, championCount = p.Champions, isInGame = p.InGame,
                serverOverDayTimeStamp = (int)new DateTimeOffset(DateTime.UtcNow.Date.AddDays(1)).ToUnixTimeSeconds(),
                skinsOwned = p.Skins.Where(s => s.Value < 0 || s.Value > now).Select(s => new SkinInfo { skinID = s.Key, expiredTimeStamp = s.Value }).ToArray(),
                currentSkin = new SkinInfo { skinID = p.Skin, expiredTimeStamp = p.Skins.TryGetValue(p.Skin, out exp) ? exp : -1 },
                followNum = FollowsOf(p.Role).Count(), fansNum = FansOf(p.Role).Count(),
                flowerTotalNum = p.FlowersFrom.Values.Sum(), flowerSenderNum = p.FlowersFrom.Count,
            };
        }

        HttpResponseFollowDetails Details(IEnumerable<Player> players)
        {
            List<Player> l = players.ToList();
            int now = Now;
            return new HttpResponseFollowDetails
            {
                names = l.Select(p => p.Name).ToArray(), icons = l.Select(p => p.Icon).ToArray(), roleID = l.Select(p => p.Role).ToArray(),
                grade = l.Select(p => p.Grade).ToArray(), status = l.Select(p => now - p.LastSeen < 90 ? 1 : 0).ToArray(),
                lastestStatus = new int[l.Count], sex = l.Select(p => p.Sex).ToArray(), ips = l.Select(p => p.Ip).ToArray(),
            };
        }

        string IconURL(Photo ph) { return m_Server.HttpBase + "/photos/" + ph.Id + "/icon.jpg"; }
        string FullURL(Photo ph) { return m_Server.HttpBase + "/photos/" + ph.Id + "/full.jpg"; }

        Photo MyPhoto(Player p, int id)
        {
            Photo ph;
            if (!Photos.TryGetValue(id, out ph) || ph.Owner != p.Role) throw new Fail(Err.NoItem, "no photo " + id);
            return ph;
        }

        static PlatformResponseLogin PLogin(Player p)
        {
            return new PlatformResponseLogin { accountName = p.Name, openID = p.OpenID, openKey = p.OpenKey, loginKey = p.LoginKey, phone = p.Phone };
        }

        /// <summary>Answers one API request with the JSON of its response (or of an error).</summary>
        public string Handle(int msgId, string msg, string ip)
        {
            lock (this)
            {
                object r;
                try
                {
                    if (msgId == S.ErrorMsg) { S.ErrorMsg = 0; throw new Fail(S.ErrorCode, "error set for a test"); }
                    r = Dispatch(msgId, msg, ip ?? "127.0.0.1");
                }
                catch (Fail f) { r = new HttpResponseBase { errorCode = f.Code, errorMsg = f.Message }; }
                catch (JsonException e) { r = new HttpResponseBase { errorCode = Err.UnknownMsg, errorMsg = e.Message }; }
                var b = (HttpResponseBase)r;
                m_Server.Log?.Invoke("api " + msgId + (b.errorCode != 0 ? " -> error " + b.errorCode + " " + b.errorMsg : ""));
                return Json.Write(r);
            }
        }

        object Dispatch(int id, string msg, string ip)
        {
            T Q<T>() { return Json.Read<T>(msg); }
            int now = Now;
            Player p, t;
            switch (id)
            {
                case 30001:
                {
                    var q = Q<HttpRequestLogin>();
                    if (q.pfID == (int)PlatformID.Tourist)
                        p = Players.Values.FirstOrDefault(x => x.PfID == q.pfID && x.OpenID == q.openID) ?? NewPlayer(q.pfID, q.openID);
                    else
                        p = Players.Values.FirstOrDefault(x => x.PfID == q.pfID && x.OpenID == q.openID && x.OpenKey == q.openKey) ?? throw new Fail(Err.BadLogin, "unknown open id");
                    p.AuthKey = Token(); p.Ip = ip; p.LastSeen = now;
                    return new HttpResponseLogin { authKey = p.AuthKey, accountName = p.Name, roleID = p.Role, serverTimeStamp = now, changeAccountNameTimeStamp = p.RenameFreeUntil };
                }
                case 30002: { var q = Q<HttpRequestPlayerInfo>(); p = Me(q); return Info(q.requestRoleID == 0 ? p : Get(q.requestRoleID)); }
                case 30003:
                {
                    // The last match's rewards: the coins for playing it, and for a win (first in the room's final
                    // ranks) the next row of GradeTable.csv, each row being one star more.
                    p = Me(Q<HttpRequestGameRewards>());
                    int coins = p.Result != null ? S.GameRewardCoins : 0;
                    if (p.Result != null && p.Result.rank == 1)
                        p.Grade = Math.Min(p.Grade + 1, System.IO.File.ReadLines(System.IO.Path.Combine(m_Server.TablesDir, "GradeTable.csv")).Count() - 1);
                    p.Gold += coins;
                    p.Result = null;
                    return new HttpResponseGameRewards { rewardCoins = coins, newGrade = p.Grade };
                }
                case 30004: Me(Q<HttpRequestSkinStore>()); return new HttpResponseSkinStore { skins = SkinsOnSale.ToArray() };
                case 30005:
                {
                    var q = Q<HttpRequestBuySkin>(); p = Me(q);
                    var item = SkinsOnSale.FirstOrDefault(s => s.skinID == q.skinID) ?? throw new Fail(Err.NoItem, "skin not on sale");
                    if (Owns(p, q.skinID)) throw new Fail(Err.SkinOwned, "skin owned");
                    if (p.Gold < item.costCoin || p.Diamonds < item.costDiamond || p.Coupons < item.costCoupon) throw new Fail(Err.NoMoney, "not enough currency");
                    p.Gold -= item.costCoin; p.Diamonds -= item.costDiamond; p.Coupons -= item.costCoupon;
                    int exp = item.expiredTime > 0 ? now + item.expiredTime : -1;
                    p.Skins[q.skinID] = exp;
                    return new HttpResponseBuySkin { skin = new SkinInfo { skinID = q.skinID, expiredTimeStamp = exp } };
                }
                case 30006:
                {
                    var q = Q<HttpRequestChangeSkin>(); p = Me(q);
                    if (!Owns(p, q.skinID)) throw new Fail(Err.SkinNotOwned, "skin not owned");
                    p.Skin = q.skinID;
                    return new HttpResponseChangeSkin { skinID = q.skinID };
                }
                case 30007:
                {
                    // The match itself (LightNet TCP/UDP, LightNet.cs) expects this key at login.
                    var q = Q<HttpRequestStartGame>(); p = Me(q);
                    if (q.followID != 0) Get(q.followID);
                    p.GameAuthKey = Token();
                    m_Server.Match.Expect(p.Role, p.GameAuthKey, q.followID, q.join, q.playMode);
                    var area = new AreaIP { ip = S.GameHost, areaID = 1, port = m_Server.Match.TcpPort, portUdp = m_Server.Match.UdpPort, room = 0 };
                    return new HttpResponseStartGame { gameAuthKey = p.GameAuthKey, time = (uint)now, followID = q.followID, areaIPs = new[] { area } };
                }
                case 30008: Me(Q<HttpRequestNotice>()); return new HttpResponseNotice { notice = S.Notice, contact1 = S.Contact1, contact2 = S.Contact2 };
                case 30009: { var q = Q<HttpRequestSubmitAdvice>(); p = Me(q); Advices.Add(p.Name + ": " + q.advice); return new HttpResponseBase(); }
                case 30010:
                {
                    var q = Q<HttpRequestResetAccountName>(); p = Me(q);
                    string n = (q.newAccountName ?? "").Trim();
                    if (n.Length == 0 || Players.Values.Any(x => x != p && x.Name == n)) throw new Fail(Err.NameTaken, "name taken");
                    if (now >= p.RenameFreeUntil) CheckCode(p.Phone, q.phoneAuthCode);
                    p.Name = n; p.RenameFreeUntil = 0;
                    return new HttpResponseResetAccountName { newAccountName = n };
                }
                case 30011: { var q = Q<HttpRequestResetSexAge>(); p = Me(q); p.Sex = q.sex; p.Age = q.age; return new HttpResponseResetSexAge { sex = p.Sex, age = p.Age }; }
                case 30012:
                {
                    // Rows startID..endID (0-based, inclusive), then the sender's own row.
                    var q = Q<HttpRequestRanks>(); p = Me(q);
                    string k = Kind(q.rankType);
                    List<Player> all = Ranked(k);
                    int s = Math.Max(0, q.startID);
                    List<Player> rows = all.Skip(s).Take(Math.Max(0, q.endID - s + 1)).Append(p).ToList();
                    return new HttpResponseRanks
                    {
                        names = rows.Select(x => x.Name).ToArray(), icons = rows.Select(x => x.Icon).ToArray(), roleID = rows.Select(x => x.Role).ToArray(),
                        sex = rows.Select(x => x.Sex).ToArray(), param1 = rows.Select(x => Stat(x, k)).ToArray(), param2 = rows.Select(x => Stat2(x, k)).ToArray(),
                        selfRank = all.IndexOf(p) + 1,
                    };
                }
                case 30013:
                {
                    p = Me(Q<HttpRequestFollowList>());
                    uint[] mine = FollowsOf(p.Role).ToArray();
                    return new HttpResponseFollowList { followIDs = mine, friendIDs = mine.Where(r => IsFollowing(r, p.Role)).ToArray() };
                }
                case 30014:
                {
                    var q = Q<HttpRequestFollowDetails>(); p = Me(q);
                    if (q.followType == 1) p.NewFans = 0;
                    return Details(Page(q.followType == 1 ? FansOf(p.Role) : FollowsOf(p.Role), q.startID, q.endID).Select(Get));
                }
                case 30015:
                {
                    var q = Q<HttpRequestFollow>(); p = Me(q); t = Get(q.followRoleID);
                    if (t == p) throw new Fail(Err.NoPlayer, "cannot follow yourself");
                    if (!IsFollowing(p.Role, t.Role)) { Follows.Add((p.Role, t.Role)); t.NewFans++; }
                    return new HttpResponseFollow { friend = IsFollowing(t.Role, p.Role) };
                }
                case 30016: { var q = Q<HttpRequestCancelFollow>(); p = Me(q); Follows.Remove((p.Role, q.followRoleID)); return new HttpResponseBase(); }
                case 30017:
                {
                    var q = Q<HttpRequestSearchAccount>(); p = Me(q);
                    string n = (q.searchAccountName ?? "").Trim();
                    return Details(Players.Values.Where(x => x != p && n.Length > 0 && x.Name.IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0).Take(20));
                }
                case 30018:
                {
                    var q = Q<HttpRequestRelationCount>(); p = Me(q); t = q.requestRoleID == 0 ? p : Get(q.requestRoleID);
                    return new HttpResponseRelationCount { followNum = FollowsOf(t.Role).Count(), fansNum = FansOf(t.Role).Count(), flowerTotalNum = t.FlowersFrom.Values.Sum(), flowerSenderNum = t.FlowersFrom.Count };
                }
                case 30020:
                {
                    p = Me(Q<HttpRequestStartUploadPhoto>());
                    var ph = new Photo { Id = m_NextPhoto++, Owner = p.Role, Sign = S.NoUploadSign ? "" : Token() };
                    Photos[ph.Id] = ph;
                    string u = m_Server.HttpBase + "/upload/" + ph.Id;
                    return new HttpResponseStartUploadPhoto { id = ph.Id, uploadIconURL = u + "/icon", uploadFullURL = u + "/full", sign = ph.Sign };
                }
                case 30021:
                {
                    var q = Q<HttpRequestEndUploadPhoto>(); p = Me(q);
                    Photo ph = MyPhoto(p, q.id);
                    ph.Done = true; ph.Review = S.PhotoReview;
                    return new HttpResponseEndUploadPhoto { id = ph.Id, iconURL = IconURL(ph), fullURL = FullURL(ph), reviewState = ph.Review };
                }
                case 30022:
                {
                    var q = Q<HttpRequestPhotoList>(); p = Me(q); t = q.requestRoleID == 0 ? p : Get(q.requestRoleID);
                    List<Photo> l = Photos.Values.Where(x => x.Owner == t.Role && x.Done).OrderBy(x => x.Id).ToList();
                    return new HttpResponsePhotoList { id = l.Select(x => x.Id).ToArray(), iconURL = l.Select(IconURL).ToArray(), fullURL = l.Select(FullURL).ToArray(), reviewState = l.Select(x => x.Review).ToArray() };
                }
                case 30023: { var q = Q<HttpRequestChangePlayerIcon>(); p = Me(q); p.Icon = IconURL(MyPhoto(p, q.id)); return new HttpResponseBase(); }
                case 30024:
                {
                    var q = Q<HttpRequestDeletePhoto>(); p = Me(q);
                    Photo ph = MyPhoto(p, q.id);
                    Photos.Remove(ph.Id);
                    if (p.Icon == IconURL(ph)) p.Icon = "";
                    return new HttpResponseBase();
                }
                case 30026:
                    p = Me(Q<HttpRequestShareInfo>());
                    return new HttpResponseShareInfo { todayGetShareReward = p.ShareToday, allCanGetShareReward = S.ShareRewardLimit, allGetShareReward = p.ShareAll, newDiamonds = p.Diamonds };
                case 30027:
                {
                    // The invitee (name + phone) brings the sender a share reward, once per invitee.
                    var q = Q<HttpRequestReGetShareReward>(); p = Me(q);
                    t = Players.Values.FirstOrDefault(x => x != p && x.Name == q.otherAccount && x.Phone.Length > 0 && x.Phone == q.otherPhone) ?? throw new Fail(Err.NoPlayer, "no such invitee");
                    if (!p.UsedCodes.Add("share:" + t.Role)) throw new Fail(Err.CodeUsed, "reward already claimed");
                    p.ShareToday++; p.ShareAll++; p.Diamonds += S.ShareRewardDiamonds;
                    return new HttpResponseReGetShareReward();
                }
                case 30030: Me(Q<HttpRequestHeartbeat>()); return new HttpResponseBase();
                case 30031: p = Me(Q<HttpRequestModuleStatus>()); return new HttpResponseModuleStatus { module = new[] { 1, 2 }, status = new[] { p.NewFans, p.NewFlowers } };
                case 30040: { var q = Q<HttpRequestSetStorage>(); p = Me(q); p.Storage[q.field ?? ""] = q.value ?? ""; return new HttpResponseBase(); }
                case 30041:
                {
                    var q = Q<HttpRequestGetStorage>(); p = Me(q);
                    return new HttpResponseGetStorage { values = (q.fields ?? new string[0]).Select(f => p.Storage.GetValueOrDefault(f ?? "", "")).ToArray() };
                }
                case 30042:
                {
                    var q = Q<HttpRequestSendFlower>(); p = Me(q); t = Get(q.receiverRoleID);
                    if (p.Gold < S.FlowerCostCoin) throw new Fail(Err.NoMoney, "not enough coins");
                    p.Gold -= S.FlowerCostCoin;
                    int n;
                    t.FlowersFrom.TryGetValue(p.Role, out n);
                    t.FlowersFrom[p.Role] = n + 1;
                    t.NewFlowers++;
                    return new HttpResponseBase();
                }
                case 30043:
                {
                    var q = Q<HttpRequestFlowerDetails>(); p = Me(q); t = q.requestRoleID == 0 ? p : Get(q.requestRoleID);
                    if (t == p) p.NewFlowers = 0;
                    var rows = Page(t.FlowersFrom.OrderByDescending(f => f.Value).ThenBy(f => f.Key), q.startID, q.endID).ToList();
                    return new HttpResponseFlowerDetails { publicInfo = rows.Select(f => Pub(Get(f.Key))).ToArray(), roleID = rows.Select(f => f.Key).ToArray(), flowerNum = rows.Select(f => f.Value).ToArray() };
                }
                case 30044:
                    Me(Q<HttpRequestSettings>());
                    return new HttpResponseSettings
                    {
                        flowerCostCoin = S.FlowerCostCoin, enableSharing = S.EnableSharing, enableExchange = S.EnableExchange, voiceChatCostCoin = S.VoiceChatCostCoin,
                        redPointAccountGradeLimit = S.RedPointGradeLimit, areaIPs = new[] { new AreaIP { ip = S.GameHost, areaID = 1, port = m_Server.Match.TcpPort, portUdp = m_Server.Match.UdpPort } },
                    };
                case 30045:
                {
                    var q = Q<HttpRequestExchangeRewards>(); p = Me(q);
                    string c = (q.exchangeCode ?? "").Trim();
                    int[] r;
                    if (!ExchangeCodes.TryGetValue(c, out r)) throw new Fail(Err.BadExchangeCode, "bad exchange code");
                    if (!p.UsedCodes.Add(c.ToUpperInvariant())) throw new Fail(Err.CodeUsed, "code already used");
                    p.Gold += r[0]; p.Diamonds += r[1]; p.Coupons += r[2];
                    return new HttpResponseExchangeRewards { rewardCoin = r[0], rewardDiamond = r[1], rewardCoupon = r[2] };
                }
                case 30046:
                {
                    // One season summary per player when S.SeasonSummary is on.
                    p = Me(Q<HttpRequestGradeSummaryRank>());
                    if (!S.SeasonSummary || p.SeasonShown) return new HttpResponseGradeSummaryRank();
                    p.SeasonShown = true; p.Gold += 100; p.Diamonds += 10;
                    return new HttpResponseGradeSummaryRank
                    {
                        isValid = 1, newSeasonStartTime = DateTime.UtcNow.ToString("yyyy-MM-dd"), rewardCoin = 100, rewardDiamond = 10,
                        lastSeasonRank = p.Grade, newSeasonRank = Math.Max(1, p.Grade - 4), cupNum = p.Trophies,
                    };
                }
                case 30047:
                    p = Me(Q<HttpRequestVoiceChat>());
                    if (p.Gold < S.VoiceChatCostCoin) throw new Fail(Err.NoMoney, "not enough coins");
                    p.Gold -= S.VoiceChatCostCoin;
                    return new HttpResponseBase();
                case 50001:
                {
                    var q = Q<PlatformRequestPasswordLogin>();
                    p = Players.Values.FirstOrDefault(x => x.Name == q.accountName && x.Password.Length > 0 && (x.Password == q.password || x.Password == Hash(q.password)));
                    return PLogin(p ?? throw new Fail(Err.BadLogin, "unknown account or wrong password"));
                }
                case 50002:
                {
                    var q = Q<PlatformRequestAutoLogin>();
                    p = Players.Values.FirstOrDefault(x => x.Name == q.accountName && x.LoginKey == q.loginKey);
                    return PLogin(p ?? throw new Fail(Err.BadLogin, "unknown account or login key"));
                }
                case 50003:
                {
                    // A phone with no account gets a new official one.
                    var q = Q<PlatformRequestPhoneLogin>();
                    CheckCode(q.phone, q.phoneAuthCode);
                    p = ByPhone(q.phone);
                    if (p == null) { p = NewPlayer((int)PlatformID.Official, null); p.Name = "Player" + p.Role; p.Phone = q.phone; }
                    if (!string.IsNullOrEmpty(q.newPassword)) p.Password = Hash(q.newPassword);
                    return PLogin(p);
                }
                case 50004:
                {
                    // Turns the guest of this device into an official account (password arrives hashed).
                    var q = Q<PlatformRequestBind>();
                    CheckCode(q.phone, q.phoneAuthCode);
                    p = Players.Values.FirstOrDefault(x => x.PfID == (int)PlatformID.Tourist && x.OpenID == q.openID) ?? NewPlayer((int)PlatformID.Tourist, q.openID);
                    t = ByPhone(q.phone);
                    if (t != null && t != p) throw new Fail(Err.PhoneBound, "phone already bound");
                    p.PfID = (int)PlatformID.Official; p.Phone = q.phone; p.Password = q.password ?? ""; p.Diamonds += S.RegisterDiamonds;
                    return PLogin(p);
                }
                case 50010:
                {
                    var q = Q<PlatformRequestPhoneAuthCode>();
                    string code = S.PhoneCode ?? new Random().Next(10000).ToString("D4");
                    PhoneCodes[q.phone ?? ""] = code;
                    m_Server.Log?.Invoke("phone code for " + q.phone + ": " + code);
                    return new HttpResponseBase();
                }
                case 50011:
                {
                    var q = Q<PlatformRequestResetPassword>();
                    CheckCode(q.phone, q.phoneAuthCode);
                    p = ByPhone(q.phone) ?? throw new Fail(Err.BadLogin, "no account with this phone");
                    p.Password = Hash(q.newPassword); p.LoginKey = Token();
                    return new PlatformResponseResetPassword { accountName = p.Name, loginKey = p.LoginKey };
                }
                default:
                    throw new Fail(Err.UnknownMsg, "unknown msg_id " + id);
            }
        }
    }
}
