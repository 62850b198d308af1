// The multiplayer match scene ("Game"): the camera, InGameSceneMP with its PlayMakerFSM and the snake
// prefabs (the player's with PlayerControllerMP), BeanManager, InGameReport, and the canvas: a UILobby
// for boxes and tips, InGameUI and its panels (shared with the tutorial scenes: InGameUIPanels), the
// match-only panels (witness, quick chat, flowers, bullet screen, announcements, voice chat, network
// status), EnterMainGame for reconnects and joins, InGameOverUI, InGameSummaryUI and DebugInfoUI.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using B = Host.Build;

namespace Host
{
    public static partial class Scenes
    {
        static void Match()
        {
            var camera = NewCamera(B.Root("Main Camera"));
            camera.gameObject.AddComponent<ScreenRenderTexture>();

            var sceneGo = B.Root("InGameScene");
            var scene = sceneGo.AddComponent<InGameSceneMP>();
            var fsm = sceneGo.AddComponent<PlayMakerFSM>();
            // The scene's machine only follows life and death here; the match itself is the server's.
            fsm.AddState("Playing").AddState("Dead").AddTransition("Playing", "PLAYER DIE", "Dead").AddTransition("Dead", "PLAYER RESPAWN", "Playing");
            scene.m_Camera = camera;
            scene.m_WidthToView = AnimationCurve.Linear(1, 8, 4, 20);
            scene.m_Border = B.Go("Border", sceneGo.transform).transform;
            scene.m_SlitherContainer = B.Go("Slithers", sceneGo.transform).transform;
            scene.m_PlayerPrefab = SnakePrefab("Player", true);
            scene.m_OtherPrefab = SnakePrefab("Other", false);
            Beans(B.Root("BeanManager"));
            B.Add<InGameReport>(B.Root("InGameReport"));

            var canvas = B.Root("InGameCanvas");
            scene.m_UI = canvas;
            var lobby = Lobby(canvas);
            if (lobby.m_Dimmer.GetComponent<Button>() == null)
                lobby.m_Dimmer.gameObject.AddComponent<Button>();
            var ui = InGameUIPanels(canvas);
            var tips = B.Go("WitnessTips", canvas.transform).AddComponent<UITipsBox>();
            tips.m_TipsItemTemplate = B.Go("Tip", tips.transform, false);
            tips.m_TipsItemTemplate.AddComponent<DestroyOnTime>();
            B.Child<Text>(tips.m_TipsItemTemplate.transform, "Text").gameObject.AddComponent<Animator>();
            scene.m_InGameWitnessTips = tips;
            MatchPanels(canvas, lobby, ui);

            var black = NewPopup(lobby, "Black");
            black.gameObject.AddComponent<UITweenAlpha>();
            var enter = B.Go("EnterMainGame", canvas.transform).AddComponent<EnterMainGame>();
            enter.m_Wait = B.Child<UIWait>(enter.transform, "Wait", false);
            enter.m_Black = black;
            enter.m_GameScene = "Game";

            // Game over: the result steps as a popup, then the summary page.
            var detail = NewPopup(lobby, "PlayerDetail");
            var detailUI = detail.gameObject.AddComponent<PlayerDetailUI>();
            detailUI.m_PlayerInfo = Info(detail.transform);
            detailUI.m_FollowStateItem = Follow(detail.transform);
            detailUI.m_PlayerSpaceButton = SpaceButton(B.Go("SpaceButton", detail.transform), null, null);
            detailUI.m_FlowerButton = Flower(detail.transform, NewPopup(lobby, "FlowerConfirm"));
            B.Add<FlowerConfirmUI>(detailUI.m_FlowerButton.m_FlowerConfirmUI.gameObject);
            B.Fill(detailUI);
            var over = NewPopup(lobby, "GameOver");
            var overUI = over.gameObject.AddComponent<InGameOverUI>();
            overUI.m_SelfRank = B.Go("SelfRank", over.transform);
            overUI.m_SelfRankText = Label(overUI.m_SelfRank.transform, "Rank");
            overUI.m_BreakRecord = B.Go("BreakRecord", over.transform);
            var rec = overUI.m_BreakRecordParams = new InGameOverUI.BreakRecordParams();
            rec.m_Score = Labelled(overUI.m_BreakRecord.transform, "Score", "new best length");
            rec.m_OldScore = Label(rec.m_Score.transform, "Old");
            rec.m_NewScore = Label(rec.m_Score.transform, "New");
            rec.m_Kill = Labelled(overUI.m_BreakRecord.transform, "Kill", "new best kill streak");
            rec.m_OldContinueKill = Label(rec.m_Kill.transform, "Old");
            rec.m_NewContinueKill = Label(rec.m_Kill.transform, "New");
            overUI.m_GradeUp = Labelled(over.transform, "GradeUp", "grade up");
            overUI.m_GradeUpParams = new InGameOverUI.GradeUpParams { m_OldGrade = Grade(overUI.m_GradeUp.transform, "Old"), m_NewGrade = Grade(overUI.m_GradeUp.transform, "New") };
            overUI.m_ContinueButton = B.Child<Button>(over.transform, "Continue");
            overUI.m_ContinueButton.onClick.AddListener(overUI.OnContinueClicked);
            Label(overUI.m_ContinueButton.transform, "Text", "Continue");
            var summary = NewPage(lobby, "Summary");
            Summary(summary.gameObject.AddComponent<InGameSummaryUI>(), detail);
            scene.OnGameEnd.AddListener(() => UILobby.Current.Popup(over));
            overUI.OnEnd.AddListener(() => UILobby.Current.GoToPage(summary));

            // The development overlay (its first child is the panel it shows).
            var debug = B.Go("DebugInfo", canvas.transform).AddComponent<DebugInfoUI>();
            debug.m_Text = Label(B.Go("Panel", debug.transform, false).transform, "Text");
        }

        static Camera NewCamera(GameObject go)
        {
            go.tag = "MainCamera";
            var camera = go.AddComponent<Camera>();
            camera.orthographic = true;
            go.AddComponent<PlayerCamera>();
            return camera;
        }

        /// <summary>A snake prefab: head (sprite), body and glow meshes, the node body and an animator.</summary>
        static SlitherMP SnakePrefab(string name, bool player)
        {
            EngineHost.CreatingPrefabs = true;
            var go = new GameObject(name);
            go.AddComponent<Animator>();
            var snake = go.AddComponent<SlitherMP>();
            var body = go.AddComponent<SlitherNodeBody>();
            body.m_Head = B.Go("Head", go.transform).transform;
            B.Go("Sprite", body.m_Head).AddComponent<SpriteRenderer>();
            body.m_BodyObject = MeshObject(go.transform, "Body");
            body.m_GlowObject = MeshObject(go.transform, "Glow");
            body.m_LocalSimulation = player;
            if (player)
                go.AddComponent<PlayerControllerMP>();
            EngineHost.CreatingPrefabs = false;
            return snake;
        }

        static void Beans(GameObject go)
        {
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            var beans = go.AddComponent<BeanManager>();
            beans.m_DevouredSpeed = beans.m_DevouredSpeedKill = AnimationCurve.Linear(0, 2, 1, 8);
            beans.m_DevouredScale = beans.m_DevouredScaleKill = AnimationCurve.Linear(0, 1, 1, 0);
            beans.m_ValueScale = AnimationCurve.Linear(0, 0.5f, 10, 2);
            beans.m_RandomCircleRadius = AnimationCurve.Linear(0, 0, 1, 0.3f);
            beans.m_RandomCirclePeriod = AnimationCurve.Linear(0, 1, 1, 3);
        }

        /// <summary>
        /// InGameUI (with its music and black cover) and the panels both the match and the tutorial
        /// show: steering, boost, respawn, mini map, ranks, names, kills, countdown.
        /// </summary>
        public static InGameUI InGameUIPanels(GameObject canvas)
        {
            var go = B.Go("InGameUI", canvas.transform);
            go.AddComponent<BGMCtrl>().m_Path = "Sounds/BGM_InGame";
            var ui = go.AddComponent<InGameUI>();
            ui.m_Black = B.Child<CanvasGroup>(go.transform, "Black");

            var swipe = B.Go("Swipe", go.transform).AddComponent<SwipeController>();
            ((RectTransform)swipe.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            swipe.m_Container = B.Go("Container", swipe.transform);
            swipe.m_Arrow = (RectTransform)B.Go("Arrow", swipe.m_Container.transform).transform;
            swipe.m_Arrow.gameObject.AddComponent<Animator>();
            swipe.m_Swiper = (RectTransform)B.Go("Swiper", swipe.m_Container.transform).transform;
            swipe.m_Swiper.gameObject.AddComponent<CanvasGroup>();
            swipe.m_SwiperHandle = (RectTransform)B.Go("Handle", swipe.m_Swiper).transform;
            swipe.m_Configs = new List<SwipeController.Params>
            {
                new SwipeController.Params { m_ShowArrow = true, m_ShowSwiper = false },
                new SwipeController.Params { m_FixPosition = true, m_DefaultSwiperOffset = new Vector2(0.2f, 0.2f) },
            };

            var boost = B.Go("Boost", go.transform).AddComponent<InGameAccelarateButton>();
            boost.m_XOffset = 150;

            var respawn = B.Go("ReSpawn", go.transform).AddComponent<InGameReSpawnUI>();
            respawn.m_Container = B.Go("Container", respawn.transform, false);
            respawn.m_Container.AddComponent<CanvasGroup>();
            respawn.m_Length = Label(respawn.m_Container.transform, "Length");
            respawn.m_Kill = Label(respawn.m_Container.transform, "Kill");
            respawn.m_KillerTips = Label(respawn.m_Container.transform, "KillerTips");
            respawn.m_ReSpawnButton = B.Child<Button>(respawn.m_Container.transform, "ReSpawnButton");
            Label(respawn.m_ReSpawnButton.transform, "Text");
            respawn.m_WitnessMode = Labelled(respawn.m_Container.transform, "WitnessMode", "the player you watch is dead");
            respawn.m_ReSpawnFormat = "Respawn ({0:0})";

            var map = B.Go("MiniMap", go.transform).AddComponent<InGameMiniMap>();
            ((RectTransform)map.transform).sizeDelta = new Vector2(200, 200);
            map.m_MiniPlayer = B.Child<Image>(map.transform, "Me").gameObject;
            map.m_MiniDeadPlayer = B.Go("Dead", map.transform);
            map.m_MiniDeadPlayer.AddComponent<CanvasGroup>();
            map.m_MiniOtherTemplate = B.Child<Image>(map.transform, "Other").gameObject;
            map.m_RankFirstColor = Color.yellow;
            map.m_RankOtherColor = Color.white;

            var ranks = B.Go("Ranks", go.transform).AddComponent<InGameRankUI>();
            ranks.m_RankItemPrefab = B.Go("Row", ranks.transform).AddComponent<InGameRankItem>();
            ranks.m_RankItemPrefab.m_Rank = B.Go("Rank", ranks.m_RankItemPrefab.transform).AddComponent<UIRankText>();
            ranks.m_RankItemPrefab.m_Rank.m_RankSprites = new List<Sprite>();
            B.Fill(ranks.m_RankItemPrefab.m_Rank);
            ranks.m_RankItemPrefab.m_Rank.m_Text.text = "";
            B.Fill(ranks.m_RankItemPrefab);
            ranks.m_MyRank = B.Go("MyRank", ranks.transform);

            var names = B.Go("Names", go.transform).AddComponent<InGameNameUI>();
            ((RectTransform)names.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            names.m_NameItemPrefab = B.Go("Name", names.transform).AddComponent<InGameNameItem>();
            names.m_NameItemPrefab.gameObject.AddComponent<CanvasGroup>();
            B.Fill(names.m_NameItemPrefab);

            var kills = B.Go("Kills", go.transform).AddComponent<InGameKillUI>();
            B.Fill(kills);
            B.Child<Text>(go.transform, "Countdown").gameObject.AddComponent<InGameCountdown>();
            return ui;
        }

        /// <summary>The panels only the match has.</summary>
        static void MatchPanels(GameObject canvas, UILobby lobby, InGameUI ui)
        {
            var root = ui.transform;
            var net = B.Go("Network", root).AddComponent<InGameNetworkStatus>();
            net.m_Threshold = new[] { 100, 300, 1000 };
            net.m_NetworkStatesWifi = new Sprite[4];
            net.m_NetworkStatesGPS = new Sprite[4];
            B.Fill(net);
            Labelled(net.m_Wait.transform, "Text", "waiting for the server");

            B.Child<Text>(root, "Info").gameObject.AddComponent<InGameInfoUI>();

            var sys = B.Go("SysInfo", root).AddComponent<InGameSysInfo>();
            sys.m_Content = B.Go("Content", sys.transform);
            sys.m_Content.AddComponent<CanvasGroup>();
            Label(sys.m_Content.transform, "Text");
            sys.m_FollowStatus = Follow(sys.m_Content.transform);

            var witness = B.Go("Witness", root).AddComponent<InGameWitnessUI>();
            witness.m_CtrlUI = B.Go("Controls", witness.transform);
            witness.m_TotalWitnessUI = B.Go("Total", witness.transform);
            witness.m_TotalWitnessText = Label(witness.m_TotalWitnessUI.transform, "Text");
            witness.m_MyWitnessUI = B.Go("Mine", witness.transform);
            witness.m_MyWitnessText = Label(witness.m_MyWitnessUI.transform, "Text");

            B.Go("Skills", root).AddComponent<InGameSkillUI>();

            // Quick chat: a player's panel and a witness's (with the flower for the watched player),
            // each shown by the bullet-screen setting.
            var confirm = NewPopup(lobby, "WordsFlowerConfirm");
            B.Add<FlowerConfirmUI>(confirm.gameObject);
            foreach (bool witnessPanel in new[] { false, true })
            {
                var status = B.Go(witnessPanel ? "WitnessWords" : "PlayerWords", root).AddComponent<InGameActiveStatus>();
                status.m_WitnessPanel = witnessPanel;
                var words = B.Go("WordsPanel", status.transform).AddComponent<InGameWordsPanel>();
                words.m_InGameWordItem = B.Go("Word", words.transform);
                words.m_InGameWordItem.AddComponent<InGameWordsItem>();
                Label(words.m_InGameWordItem.transform, "Text");
                words.m_BulletScreen = Labelled(status.transform, "WordsButton", "words");
                words.m_ClickPanel = B.Go("ClickPanel", status.transform, false);
                if (witnessPanel)
                    words.m_SendFlowers = Flower(status.transform, confirm).gameObject;
                var area = B.Go("BulletScreen", status.transform).AddComponent<InGameBulletScreenArea>();
                ((RectTransform)area.transform).sizeDelta = new Vector2(Screen.width, 300);
                area.m_InGameBulletSreenItem = B.Go("Item", area.transform);
                area.m_InGameBulletSreenItem.AddComponent<InGameBulletSreenItem>();
                Label(area.m_InGameBulletSreenItem.transform, "Text");
                var flowers = B.Go("Flowers", status.transform).AddComponent<InGameFlowerPanel>();
                flowers.m_FlowerItem = B.Go("Item", flowers.transform);
                B.Fill(flowers.m_FlowerItem.AddComponent<InGameFlowerItem>());
            }

            // Voice chat: push to talk, the speaker's name with ban and follow, the level meter.
            var voiceGo = B.Go("VoiceChat", root);
            var recorder = voiceGo.AddComponent<SoundRecoder>();
            var voice = voiceGo.AddComponent<InGameVoiceChatUI>();
            recorder.onRecordStop.AddListener(voice.OnRecordStop);
            recorder.onRecordCountDown.AddListener(voice.OnCountDown);
            recorder.onPlayStop.AddListener(() => InGameUI.Inst.FadeBGM(false));
            voice.m_RecordStateItem = States(voiceGo.transform, "RecordState", "free", "busy");
            voice.m_CountDownGO = B.Go("CountDown", voiceGo.transform);
            voice.m_CountDown = Label(voice.m_CountDownGO.transform, "Text");
            voice.m_PlayGO = B.Go("Playing", voiceGo.transform);
            voice.m_SpokesManName = Label(voice.m_PlayGO.transform, "Speaker");
            voice.m_BanStateitem = States(voice.m_PlayGO.transform, "Ban", "ban", "unban");
            voice.m_FollowStatus = Follow(voice.m_PlayGO.transform);
            voice.m_Volume = B.Go("Volume", voiceGo.transform).AddComponent<InGameVolume>();
            voice.m_Volume.m_GoList = Enumerable.Range(1, 4).Select(i => B.Go("Level" + i, voice.m_Volume.transform)).ToList();
            voice.m_StartRecordGO = Labelled(voiceGo.transform, "Talk", "talk");
            EngineHost.CreatingPrefabs = true;
            voice.m_CoinCost = B.Go("CoinCost", null);
            B.Child<Text>(voice.m_CoinCost.transform, "Text");
            voice.m_CoinCost.AddComponent<DestroyOnTime>();
            EngineHost.CreatingPrefabs = false;
            B.Fill(voice);
        }

        static void Summary(InGameSummaryUI s, UIPopup detail)
        {
            var t = s.transform;
            s.m_MyName = Label(t, "MyName");
            s.m_MyRank = B.Go("MyRank", t).AddComponent<UIRankText>();
            s.m_MyRank.m_RankSprites = new List<Sprite>();
            B.Fill(s.m_MyRank);
            s.m_MyRank.m_Text.text = "";
            s.m_MyLength = Label(t, "MyLength");
            s.m_MyMaxLength = Label(t, "MyMaxLength");
            s.m_MyKill = Label(t, "MyKill");
            s.m_Reward = B.Go("Reward", t);
            s.m_RewardCount = Label(s.m_Reward.transform, "Count");
            s.m_PlayerInfoUI = Info(t);
            s.m_Content = B.Go("Results", t).transform;
            s.m_ResultItemTemplate = ResultRow(s.m_Content, "Row", detail);
            s.m_MVPItem = ResultRow(t, "MVP", detail);
            s.m_Waiting = "...";
            var back = B.Child<Button>(t, "Back");
            back.onClick.AddListener(s.BackToLobdy);
            Label(back.transform, "Text", "Back to lobby");
        }

        static InGameOtherResultItem ResultRow(Transform parent, string name, UIPopup detail)
        {
            var row = B.Go(name, parent).AddComponent<InGameOtherResultItem>();
            row.m_Rank = B.Go("Rank", row.transform).AddComponent<UIRankText>();
            row.m_Rank.m_RankSprites = new List<Sprite>();
            B.Fill(row.m_Rank);
            row.m_Rank.m_Text.text = "";
            row.m_FollowStatus = Follow(row.transform);
            row.m_PlayerDetailUI = detail;
            row.m_Sex = B.Child<UIStateImage>(row.transform, "Sex");
            row.m_Sex.m_Sprites = new List<Sprite> { null, null };
            row.m_HeadIcon = B.Child<RemoteTexture>(row.transform, "Icon");
            B.Fill(row);
            return row;
        }
    }
}
