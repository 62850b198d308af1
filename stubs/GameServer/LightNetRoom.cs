// Stands in for the game's match server, match part: rooms (solo or team) of snakes that the clients
// steer (CmdTurn, CmdAccelarate), a few snakes of the server's own, beans that heads eat, kills and the
// beans the dead drop, respawns, words, flowers and voice relayed, rank and minimap syncs, witnesses,
// and game over when the match time ends. Ten steps a second.
using System;
using System.Collections.Generic;
using System.Linq;
using GameMessages;
using LightNet;
using UnityEngine;

namespace GameServer
{
    public class Snake
    {
        public uint Id;
        public string Name;
        public int Skin, Team, Kills, Streak;
        public bool Accel;
        public float Score, TurnAt;
        public Vector2 Dir = Vector2.up, Target = Vector2.up;
        public List<Vector2> Points = new List<Vector2>();
        public Session Owner;   // null: the server moves it
        public Vector2 Head { get { return Points[0]; } }
        public float Length { get { return 10 + Score * 0.5f; } }
        public float Width { get { return Mathf.Min(1 + Length * 0.02f, 4f); } }
    }

    public class Room
    {
        public int Id, Seconds;
        public bool Team, Over;
        public DateTime Start = DateTime.Now;
        public List<Snake> Snakes = new List<Snake>();
        public List<Session> Members = new List<Session>();
        public Dictionary<uint, NameInfo> Names = new Dictionary<uint, NameInfo>();
        public Dictionary<uint, PlayerSummaryInfo> Stats = new Dictionary<uint, PlayerSummaryInfo>();
        public List<BeanInfo> Beans = new List<BeanInfo>();
        public uint NextBean = 1, Speaker;
        public Dictionary<uint, float> Dropped = new Dictionary<uint, float>();   // beans from the dead -> the score each gives
        public Dictionary<uint, uint> InScene = new Dictionary<uint, uint>();   // clients whose match scene is loaded -> the snake they see
        public float Clock, NextSlow, NextRefresh, NextBot;
        public System.Random Rnd = new System.Random(7);
        public float TimeLeft { get { return Seconds - (float)(DateTime.Now - Start).TotalSeconds; } }
        public Snake Find(uint id) { return Snakes.FirstOrDefault(x => x.Id == id); }
    }

    public partial class LightNetServer
    {
        public const int TickMs = 100;
        const float Spacing = 0.5f;
        static readonly string[] BotNames = { "Ann", "Ben", "Cid", "Dot", "Eve", "Fay", "Gus", "Hal" };
        static readonly string[] TeamNames = { "", "Red", "Blue" };
        // What the dead drop: the single-player scene's numbers (InGameSceneSP's m_ScoreScale and m_DieScore* defaults).
        const float ScoreScale = 100, DieScoreBase = 250, DieScorePercent = 0.6f, DieScoreCountRatio = 2.5f, DieScoreVisualScale = 0.5f,
            DieScoreRandValueMin = 0.8f, DieScoreRandValueMax = 1.2f, DieScoreRandOffset = 0.7f;
        /// <summary>Knobs (Reset puts them back): match length, the server's own snakes, beans, arena radius (≤ 100).</summary>
        public int MatchSeconds, Bots, BeanCount;
        public float Radius;
        public bool AutoBots;   // false: the server's snakes stand still and none are added
        public readonly List<Room> Rooms = new List<Room>();
        int m_NextRoom = 1;

        Vector2 Center { get { return new Vector2(Radius, Radius); } }

        void Broadcast(Room r, CmdOrRpc msg)
        {
            foreach (var m in r.Members.ToArray())
                if (m.Loaded) Send(m, msg);
        }

        void Handle(Session s, object msg)
        {
            Room r = s.Room;
            Snake me = r != null && !s.Witness ? r.Find(s.Role) : null;
            switch (msg)
            {
                case CmdLogin l: Login(s, l); break;
                case CmdSceneLoadComplete _:
                    if (r == null) break;
                    s.Loaded = true;
                    r.InScene[s.Role] = s.Watch;
                    if (!s.Witness && me == null) Spawn(r, s.Role, s.Name, s.Skin, s);
                    else if (me != null) me.Owner = s;
                    Send(s, new RpcReSpawn { playerID = s.Watch });
                    Broadcast(r, new RpcNameSync { names = r.Names.Values.ToArray() });
                    Send(s, new RpcBeanRefresh { beans = r.Beans.ToArray() });
                    Send(s, new RpcInfoSync { info = "Room " + r.Id + ": " + r.Members.Count + " player(s), " + (int)r.TimeLeft + " s left", durationSec = 5 });
                    if (r.Speaker != 0) Send(s, new RpcVoiceChatStatus { roldID = r.Speaker });
                    if (!s.Witness)
                        Broadcast(r, new RpcSysInfoWords { playerIDs = new[] { s.Role, 0u }, names = new[] { s.Name, "" }, wordID = 17 });
                    else
                        foreach (var o in r.Members.Where(x => x.Role == s.Watch))
                            Send(o, new RpcWitnessNewAdd { id = s.Role, name = s.Name });
                    break;
                case CmdReSpawn _:
                    if (r == null || s.Witness || me != null) break;
                    Spawn(r, s.Role, s.Name, s.Skin, s);
                    foreach (var m in r.Members.Where(x => x.Watch == s.Role && x.Loaded))
                        Send(m, new RpcReSpawn { playerID = s.Role });
                    break;
                case CmdTurn t: if (me != null && t.targetDir.sqrMagnitude > 0) me.Target = t.targetDir.normalized; break;
                case CmdAccelarate a: if (me != null) me.Accel = a.start; break;
                case CmdDie d: if (me != null && !r.Team) Kill(r, me, d.killer); break;
                case CmdPing p: Send(s, new RpcPong { i = p.i }); break;
                case CmdPause p: Log(s.Role + (p.pause ? " paused" : " resumed")); break;
                case CmdSendWords w:
                    Log(s.Name + " says " + w.wordID);
                    if (r != null) Broadcast(r, new RpcWitnessWords { id = s.Role, name = s.Name, wordID = w.wordID });
                    break;
                case CmdWantVoiceChat _:
                    if (r == null) break;
                    bool allow = r.Speaker == 0 || r.Speaker == s.Role;
                    Send(s, new RpcWantVoiceChat { isAllow = allow });
                    if (allow) { r.Speaker = s.Role; Broadcast(r, new RpcVoiceChatStatus { roldID = s.Role }); }
                    break;
                case CmdVoiceChat v:
                    if (r == null || r.Speaker != s.Role) break;
                    // Listeners who turned voice off get only an empty last chunk.
                    foreach (var m in r.Members.Where(x => x != s && x.Loaded))
                        if (m.Voice) Send(m, new RpcVoiceData { id = v.id, seq = v.seq, end = v.end, data = v.data });
                        else if (v.end) Send(m, new RpcVoiceData { id = v.id, seq = v.seq, end = true, data = new byte[0] });
                    break;
                case CmdEndVoiceChat _:
                    if (r != null && r.Speaker == s.Role) { r.Speaker = 0; Broadcast(r, new RpcVoiceChatStatus()); }
                    break;
                case CmdUseVoiceChat u: s.Voice = u.use; break;
            }
        }

        /// <summary>A login (or a reconnect's): checked against the start-game ticket, then into a room.</summary>
        void Login(Session s, CmdLogin l)
        {
            Ticket t;
            bool known;
            lock (Tickets) known = Tickets.TryGetValue(l.roleID, out t);
            if (!known || t.Key != l.gameAuthKey)
            {
                Send(s, new RpcError { errorState = Err.Session });
                Close(s);
                return;
            }
            foreach (var old in Sessions.Where(x => x != s && x.Role == l.roleID).ToArray())
            {
                // The client's UDP login may have reached the old line first: its address and count go on.
                if (old.Udp != null) { s.Udp = old.Udp; s.UdpSeq = old.UdpSeq; s.UdpRecvSeq = old.UdpRecvSeq; }
                Close(old);
            }
            s.Role = l.roleID; s.Login = l; s.Name = l.name ?? ""; s.Skin = l.skinID; s.Voice = l.useVoiceChat;
            var pi = l.publicInfo ?? new PlayerPublicInfo();
            s.Pub = new PlayerPublicInfo { accountName = pi.accountName ?? s.Name, ip = pi.ip ?? "", iconURL = pi.iconURL ?? "", sex = pi.sex, age = pi.age, grade = pi.grade };
            uint follow = l.followID != 0 ? l.followID : t.Join ? t.Follow : 0;
            s.Witness = l.followID != 0;
            s.Watch = s.Witness ? follow : s.Role;
            // Back to the room of its snake (a reconnect), else the followed player's room, else any room of the mode.
            Room r = Rooms.FirstOrDefault(x => x.Find(s.Role) != null);
            if (r == null && follow != 0)
                r = Rooms.FirstOrDefault(x => x.Find(follow) != null || x.Members.Any(m => m.Role == follow && !m.Witness));
            if (r == null && follow == 0)
                r = Rooms.FirstOrDefault(x => x.Team == t.Team) ?? NewRoom(t.Team);
            if (r == null || !r.Names.ContainsKey(follow) && follow != 0)
            {
                Send(s, new RpcError { errorState = Err.NoPlayer });
                Close(s);
                return;
            }
            if (s.Room != null && s.Room != r) s.Room.Members.Remove(s);
            s.Room = r;
            // A reconnect from a running match scene carries on in it; any other login loads the scene.
            uint seen;
            s.Loaded = l.reconnect && r.InScene.TryGetValue(s.Role, out seen) && seen == s.Watch;
            if (!s.Loaded) r.InScene.Remove(s.Role);
            r.Members.RemoveAll(x => x.Role == s.Role);
            r.Members.Add(s);
            if (!s.Witness)
            {
                NameInfo n;
                int team = r.Names.TryGetValue(s.Role, out n) ? n.teamOrderID : TeamFor(r);
                r.Names[s.Role] = new NameInfo { id = s.Role, name = s.Name, teamOrderID = team, teamName = TeamNames[team], publicInfo = s.Pub };
                SetInGame(s.Role, true);
            }
            var watched = r.Find(s.Watch);
            if (watched != null && s.Loaded && !s.Witness) watched.Owner = s;
            Log("login " + s.Role + " " + s.Name + " room " + r.Id + (s.Witness ? " watching " + s.Watch : "") + (l.reconnect ? " (reconnect)" : ""));
            if (s.Loaded) return;
            Send(s, new RpcSceneInitialize
            {
                sceneRadius = Radius, timeTotal = r.Seconds, timeLeft = (int)r.TimeLeft, collisionDistance = 1,
                initialPos = watched != null ? watched.Head : Center, playerNameInfo = r.Names[s.Watch],
            });
        }

        Room NewRoom(bool team)
        {
            var r = new Room { Id = m_NextRoom++, Team = team, Seconds = MatchSeconds };
            Rooms.Add(r);
            for (uint i = 1; i <= Bots; i++)
                Spawn(r, i, BotNames[(i - 1) % BotNames.Length], (int)(i % 3) + 1, null, true);
            AddBeans(r, BeanCount);
            return r;
        }

        int TeamFor(Room r)
        {
            if (!r.Team) return 0;
            return r.Names.Values.Count(n => n.teamOrderID == 1) <= r.Names.Values.Count(n => n.teamOrderID == 2) ? 1 : 2;
        }

        void SetInGame(uint role, bool on)
        {
            Player p;
            lock (m_Server.Store)
                if (m_Server.Store.Players.TryGetValue(role, out p)) p.InGame = on;
        }

        Snake Spawn(Room r, uint id, string name, int skin, Session owner, bool npc = false)
        {
            // The best of a few places: the farthest from the other heads, heading round the centre.
            var head = Enumerable.Range(0, 8).Select(_ =>
            {
                float a = (float)(r.Rnd.NextDouble() * Math.PI * 2), d = (float)(0.2 + r.Rnd.NextDouble() * 0.4) * Radius;
                return Center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * d;
            }).OrderByDescending(p => r.Snakes.Select(o => (o.Head - p).magnitude).DefaultIfEmpty(Radius).Min()).First();
            var dir = new Vector2(-(head - Center).y, (head - Center).x).normalized;
            var s = new Snake { Id = id, Name = name, Skin = skin, Owner = owner, Dir = dir, Target = dir };
            for (int i = 0; i <= (int)(s.Length / Spacing); i++)
                s.Points.Add(head - dir * (i * Spacing));
            r.Snakes.Add(s);
            if (!r.Names.ContainsKey(id))
            {
                int team = TeamFor(r);
                r.Names[id] = new NameInfo { id = id, name = name, npc = npc, teamOrderID = team, teamName = TeamNames[team], publicInfo = new PlayerPublicInfo { accountName = name, ip = "", iconURL = "" } };
                Broadcast(r, new RpcNameSync { names = new[] { r.Names[id] } });
            }
            s.Team = r.Names[id].teamOrderID;
            PlayerSummaryInfo st;
            if (!r.Stats.TryGetValue(id, out st)) r.Stats[id] = st = new PlayerSummaryInfo { id = id };
            s.Kills = st.totalKillCount;
            return s;
        }

        void AddBeans(Room r, int n)
        {
            var spawned = new List<BeanInfo>();
            for (int i = 0; i < n; i++)
            {
                float a = (float)(r.Rnd.NextDouble() * Math.PI * 2), d = (float)Math.Sqrt(r.Rnd.NextDouble()) * Radius * 0.9f;
                spawned.Add(new BeanInfo { id = r.NextBean++, pos = Center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * d, value = 1 + r.Rnd.Next(3) });
            }
            r.Beans.AddRange(spawned);
            Broadcast(r, new RpcBeanSpawned { beans = spawned.ToArray() });
        }

        /// <summary>
        /// A death: the body becomes beans of its skin by the single-player rule (InGameSceneSP.GenerateBeansFromSlither):
        /// a base plus a share of the score, spread along the body; the killer counts it, the dead one's viewers are told who.
        /// </summary>
        void Kill(Room r, Snake s, uint killer)
        {
            r.Snakes.Remove(s);
            var dropped = new List<BeanInfo>();
            int count = (int)(s.Width * s.Points.Count * DieScoreCountRatio);
            float value = (DieScoreBase + s.Score * ScoreScale * DieScorePercent) / (count * ScoreScale);
            for (int i = 0; i < count; i++)
            {
                float a = (float)(r.Rnd.NextDouble() * Math.PI * 2), d = (float)Math.Sqrt(r.Rnd.NextDouble()) * s.Width * 0.5f * DieScoreRandOffset;
                var b = new BeanInfo { id = r.NextBean++, pos = s.Points[i * s.Points.Count / count] + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * d, value = DieScoreVisualScale * s.Width };
                r.Dropped[b.id] = value * (DieScoreRandValueMin + (float)r.Rnd.NextDouble() * (DieScoreRandValueMax - DieScoreRandValueMin));
                dropped.Add(b);
            }
            r.Beans.AddRange(dropped);
            Broadcast(r, new RpcBeanSpawned { beans = dropped.ToArray() });
            Broadcast(r, new RpcBeanFromSlitherSpawned { beans = new[] { new BeanFromSlitherInfo { skinID = s.Skin, beanIDs = dropped.Select(b => b.id).ToArray() } } });
            var k = r.Find(killer);
            if (k != null)
            {
                k.Kills++;
                k.Streak++;
                var ks = r.Stats[k.Id];
                ks.totalKillCount = k.Kills;
                ks.continueKillCount = Math.Max(ks.continueKillCount, k.Streak);
                Broadcast(r, new RpcSysInfoWords { playerIDs = new[] { k.Id, s.Id }, names = new[] { k.Name, s.Name }, wordID = 16, param = (int)s.Length });
            }
            r.Stats[s.Id].length = 0;
            foreach (var m in r.Members.Where(x => x.Watch == s.Id && x.Loaded))
                Send(m, new RpcKiller { killer = killer });
            if (s.Owner == null) r.NextBot = r.Clock + 3;
            Log(s.Name + " died, killer " + killer);
        }

        void Tick()
        {
            lock (Lock)
                foreach (var r in Rooms.ToArray())
                {
                    try { Step(r, TickMs / 1000f); }
                    catch (Exception e) { Log("step: " + e); }
                }
        }

        void Step(Room r, float dt)
        {
            r.Clock += dt;
            if (r.TimeLeft <= 0) { GameOver(r); return; }
            // The server's own snakes come back a while after they die.
            if (AutoBots && r.Clock >= r.NextBot && r.Snakes.Count(x => r.Names[x.Id].npc) < Bots)
                for (uint i = 1; i <= Bots; i++)
                    if (r.Find(i) == null) { Spawn(r, i, BotNames[(i - 1) % BotNames.Length], (int)(i % 3) + 1, null, true); break; }
            foreach (var s in r.Snakes.ToArray())
            {
                if (s.Owner == null)
                {
                    if (!AutoBots) continue;
                    if (r.Clock >= s.TurnAt)
                    {
                        float a = (float)(r.Rnd.NextDouble() * Math.PI * 2);
                        s.Target = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                        s.TurnAt = r.Clock + 1 + (float)r.Rnd.NextDouble();
                    }
                    if ((s.Head - Center).magnitude > Radius - 6) s.Target = (Center - s.Head).normalized;
                }
                Move(s, dt);
            }
            // Heads the server judges: its own snakes, and everyone in team play (the clients judge solo play).
            foreach (var s in r.Snakes.ToArray())
            {
                if (s.Owner != null && !s.Owner.Closed && !r.Team) continue;
                if ((s.Head - Center).magnitude + s.Width * 0.4f >= Radius) { Kill(r, s, 0); continue; }
                var other = r.Snakes.FirstOrDefault(o => o != s && (!r.Team || o.Team != s.Team) &&
                    o.Points.Skip(2).Any(p => (p - s.Head).magnitude < (o.Width + s.Width) * 0.45f));
                if (other != null) Kill(r, s, other.Id);
            }
            Eat(r);
            foreach (var s in r.Snakes)
            {
                var st = r.Stats[s.Id];
                st.length = s.Length;
                st.maxLength = Math.Max(st.maxLength, s.Length);
            }
            var ranked = r.Snakes.OrderByDescending(x => x.Length).ToList();
            var heads = ranked.Select((s, i) => new SlitherHeadInfo
            {
                id = s.Id, skinID = s.Skin, width = s.Width, length = s.Length, score = s.Score, playerRank = (ushort)(i + 1), accelarating = s.Accel,
                speed = s.Dir * Speed(s), head = s.Head, continueKillCount = (short)s.Streak, totalKillCount = (short)s.Kills,
            }).ToArray();
            var bodies = r.Snakes.Select(s => new SlitherBodyInfo { id = s.Id, points = s.Points.ToArray() }).ToArray();
            Broadcast(r, new RpcSlitherHeadSync { slithers = heads });
            Broadcast(r, new RpcSlitherBodySync { slithers = bodies });
            if (r.Clock < r.NextSlow) return;
            r.NextSlow = r.Clock + 1;
            RankInfo[] ranks = r.Team
                ? ranked.GroupBy(x => x.Team).Select(g => new RankInfo { id = (uint)g.Key, score = g.Sum(x => x.Length), slitherNum = g.Count() }).OrderByDescending(x => x.score).ToArray()
                : ranked.Take(10).Select(x => new RankInfo { id = x.Id, score = x.Length, slitherNum = 1 }).ToArray();
            Broadcast(r, new RpcRankSync { topRanks = ranks, totalPlayerNum = r.Snakes.Count });
            Broadcast(r, new RpcMiniMapSync { slithers = ranked.Select(x => new MiniSlitherInfo { id = x.Id, head = x.Head }).ToArray() });
            Broadcast(r, new RpcWitnessTotal { num = r.Members.Count(x => x.Witness) });
            foreach (var m in r.Members.Where(x => !x.Witness && x.Loaded))
                Send(m, new RpcWitnessMy { num = r.Members.Count(x => x.Witness && x.Watch == m.Role) });
            if (r.Clock >= r.NextRefresh)
            {
                r.NextRefresh = r.Clock + 5;
                Broadcast(r, new RpcBeanRefresh { beans = r.Beans.ToArray() });
            }
        }

        static float Speed(Snake s) { return s.Accel ? 5 : 2; }

        void Move(Snake s, float dt)
        {
            float turn = Mathf.Atan2(s.Dir.x * s.Target.y - s.Dir.y * s.Target.x, Vector2.Dot(s.Dir, s.Target)), step = 3 * dt;
            float a = Mathf.Atan2(s.Dir.y, s.Dir.x) + Mathf.Clamp(turn, -step, step);
            s.Dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
            if (s.Accel) s.Score = Math.Max(0, s.Score - dt);
            s.Points[0] = s.Head + s.Dir * Speed(s) * dt;
            if ((s.Points[0] - s.Points[1]).magnitude >= Spacing)
                s.Points.Insert(1, s.Points[0] - s.Dir * 0.001f);
            int n = (int)(s.Length / Spacing) + 1;
            while (s.Points.Count > n) s.Points.RemoveAt(s.Points.Count - 1);
        }

        void Eat(Room r)
        {
            var eaten = new List<BeanInfo>();
            var eaters = new List<uint>();
            foreach (var s in r.Snakes)
                foreach (var b in r.Beans.Where(b => (b.pos - s.Head).magnitude < s.Width * 0.5f + 1 && !eaten.Contains(b)).ToArray())
                {
                    eaten.Add(b);
                    eaters.Add(s.Id);
                    s.Score += r.Dropped.GetValueOrDefault(b.id, b.value);
                }
            if (eaten.Count == 0) return;
            r.Beans.RemoveAll(eaten.Contains);
            foreach (bool kill in new[] { false, true })
            {
                var ids = eaten.Select((b, i) => i).Where(i => r.Dropped.ContainsKey(eaten[i].id) == kill).ToArray();
                if (ids.Length > 0)
                    Broadcast(r, new RpcBeanDevoured { kill = kill, beanIDs = ids.Select(i => eaten[i].id).ToArray(), slitherIDs = ids.Select(i => eaters[i]).ToArray() });
            }
            foreach (var b in eaten) r.Dropped.Remove(b.id);
            int plain = r.Beans.Count(b => !r.Dropped.ContainsKey(b.id));
            if (plain < BeanCount) AddBeans(r, BeanCount - plain);
        }

        /// <summary>Final ranks (longest first, the one with most kills again last as the MVP), each client's own, records kept.</summary>
        void GameOver(Room r)
        {
            var list = r.Stats.Values.OrderByDescending(x => x.length).ThenByDescending(x => x.maxLength).ToList();
            for (int i = 0; i < list.Count; i++) list[i].rank = (short)(i + 1);
            var mvp = list.OrderByDescending(x => x.totalKillCount).ThenBy(x => x.rank).First();
            var ranks = list.Concat(new[] { mvp }).ToArray();
            foreach (var m in r.Members.ToArray())
            {
                PlayerSummaryInfo own;
                r.Stats.TryGetValue(m.Watch, out own);
                own = own ?? new PlayerSummaryInfo { id = m.Watch };
                Send(m, new RpcGameOverRanks { ranks = ranks });
                Send(m, new RpcGameOverSelfRank { rank = own });
                Send(m, new RpcGameOver { maxScore = (int)own.maxLength, maxContinueKill = own.continueKillCount });
                m.Room = null;
                if (m.Witness) continue;
                Player p;
                lock (m_Server.Store)
                    if (m_Server.Store.Players.TryGetValue(m.Role, out p))
                    {
                        p.Score = Math.Max(p.Score, (int)own.maxLength);
                        p.MaxKill = Math.Max(p.MaxKill, own.continueKillCount);
                        p.Kills += own.totalKillCount;
                        if (own.rank == 1) p.Champions++;
                        p.Result = own;
                    }
            }
            foreach (var id in r.Names.Keys) SetInGame(id, false);
            r.Over = true;
            Rooms.Remove(r);
            Log("room " + r.Id + " over");
        }
    }
}
