// The multiplayer match scene ("Game"): the camera, InGameSceneMP with its PlayMakerFSM and the snake
// prefabs (the player's with PlayerControllerMP), BeanManager, InGameReport, InGameUI and its panels
// (InGameUIBuild, shared with the tutorial), a UILobby for boxes and tips, the match-only panels (witness, quick chat, flowers, bullet screen, announcements, voice chat, network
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
            // The camera is built first because the scene object stores it in m_Camera, and the
            // same camera object also carries the ScreenRenderTexture component.
            var camera = NewCamera(B.Root("Main Camera"));
            camera.gameObject.AddComponent<ScreenRenderTexture>();

            var sceneGo = B.Root("InGameScene");
            var scene = sceneGo.AddComponent<InGameSceneMP>();
            var fsm = sceneGo.AddComponent<PlayMakerFSM>();
            // The scene's machine only follows life and death here; the match itself is the server's.
            fsm.AddState("Playing").AddState("Dead").AddTransition("Playing", "PLAYER DIE", "Dead").AddTransition("Dead", "PLAYER RESPAWN", "Playing");
            scene.m_Camera = camera;
            // A straight line from (1, 8) to (4, 20), so the curve gives 8 at 1, 14 at 2.5 and 20
            // at 4; its value at 1 equals the orthographic size of 8 that NewCamera sets.
            scene.m_WidthToView = AnimationCurve.Linear(1, 8, 4, 20);
            scene.m_Border = B.Go("Border", sceneGo.transform).transform;
            scene.m_SlitherContainer = B.Go("Slithers", sceneGo.transform).transform;
            // The two prefabs differ only in local simulation and in the PlayerControllerMP on the
            // player's, both set inside SnakePrefab.
            scene.m_PlayerPrefab = SnakePrefab("Player", true);
            scene.m_OtherPrefab = SnakePrefab("Other", false);
            // The match's beans are worth 1 to 3, more when dropped by the dead.
            Beans(B.Root("BeanManager"), AnimationCurve.Linear(0, 0.5f, 10, 2));
            B.Add<InGameReport>(B.Root("InGameReport"));

            // The in-game UI sits on its own root, InGameCanvas, and the scene keeps its object in
            // m_UI; the lobby, tips and match-only panels hang from a second root, MatchCanvas.
            var ui = InGameUIBuild.Create(B.Root("InGameCanvas"));
            var canvas = B.Root("MatchCanvas");
            scene.m_UI = ui.gameObject;
            // Every NewPopup and NewPage call below takes this lobby, so it has to exist before
            // any popup or page is made.
            var lobby = InGameLobby(canvas);
            scene.m_InGameWitnessTips = TipsBox(canvas.transform, "WitnessTips");
            // The panels are parented under the in-game UI, not under MatchCanvas; the lobby is
            // passed in only to host the quick chat's flower confirmation popup.
            MatchPanels(canvas, lobby, ui);

            var black = NewPopup(lobby, "Black");
            black.gameObject.AddComponent<UITweenAlpha>();
            // EnterMainGame gets the faded black popup and a scene name, and that name is the
            // "Game" this scene carries.
            var enter = B.Go("EnterMainGame", canvas.transform).AddComponent<EnterMainGame>();
            enter.m_Wait = B.Child<UIWait>(enter.transform, "Wait", false);
            enter.m_Black = black;
            enter.m_GameScene = "Game";

            // Game over: the result steps as a popup, then the summary page.
            var detail = NewPopup(lobby, "PlayerDetail");
            // The detail popup is built before the summary, because each result row made in
            // Summary keeps a reference to it.
            var detailUI = detail.gameObject.AddComponent<PlayerDetailUI>();
            detailUI.m_PlayerInfo = Info(detail.transform);
            detailUI.m_FollowStateItem = Follow(detail.transform);
            detailUI.m_PlayerSpaceButton = SpaceButton(B.Go("SpaceButton", detail.transform), null, null);
            detailUI.m_FlowerButton = Flower(detail.transform, NewPopup(lobby, "FlowerConfirm"));
            // The confirmation popup here is the FlowerConfirm popup created on the line above and
            // passed into Flower.
            B.Add<FlowerConfirmUI>(detailUI.m_FlowerButton.m_FlowerConfirmUI.gameObject);
            B.Fill(detailUI);
            var over = NewPopup(lobby, "GameOver");
            var overUI = over.gameObject.AddComponent<InGameOverUI>();
            overUI.m_SelfRank = B.Go("SelfRank", over.transform);
            overUI.m_SelfRankText = Label(overUI.m_SelfRank.transform, "Rank");
            overUI.m_BreakRecord = B.Go("BreakRecord", over.transform);
            // The assignment chain stores the new params object on the UI and keeps it in rec, so
            // the fields set through rec land on overUI.m_BreakRecordParams.
            var rec = overUI.m_BreakRecordParams = new InGameOverUI.BreakRecordParams();
            rec.m_Score = Labelled(overUI.m_BreakRecord.transform, "Score", "new best length");
            rec.m_OldScore = Label(rec.m_Score.transform, "Old");
            rec.m_NewScore = Label(rec.m_Score.transform, "New");
            rec.m_Kill = Labelled(overUI.m_BreakRecord.transform, "Kill", "new best kill streak");
            rec.m_OldContinueKill = Label(rec.m_Kill.transform, "Old");
            rec.m_NewContinueKill = Label(rec.m_Kill.transform, "New");
            overUI.m_GradeUp = Labelled(over.transform, "GradeUp", "grade up");
            // The old and new grades are built under the GradeUp label, like the old and new
            // values under each break-record row.
            overUI.m_GradeUpParams = new InGameOverUI.GradeUpParams { m_OldGrade = Grade(overUI.m_GradeUp.transform, "Old"), m_NewGrade = Grade(overUI.m_GradeUp.transform, "New") };
            overUI.m_ContinueButton = B.Child<Button>(over.transform, "Continue");
            overUI.m_ContinueButton.onClick.AddListener(overUI.OnContinueClicked);
            Label(overUI.m_ContinueButton.transform, "Text", "Continue");
            var summary = NewPage(lobby, "Summary");
            Summary(summary.gameObject.AddComponent<InGameSummaryUI>(), detail);
            // UILobby.Current is read when the event fires, not now, so the game-over popup opens
            // on whichever lobby is current at that moment.
            scene.OnGameEnd.AddListener(() => UILobby.Current.Popup(over));
            // Together with the game-end listener this forms the end flow: the game-over popup
            // first, then the summary page once the game-over UI raises OnEnd.
            overUI.OnEnd.AddListener(() => UILobby.Current.GoToPage(summary));

            // The development overlay (its first child is the panel it shows).
            var debug = B.Go("DebugInfo", canvas.transform).AddComponent<DebugInfoUI>();
            // The Panel child is made with false passed to the builder, and the debug text is
            // placed inside it.
            debug.m_Text = Label(B.Go("Panel", debug.transform, false).transform, "Text");
        }

        /// <summary>The scene's main camera: orthographic, following the player.</summary>
        static Camera NewCamera(GameObject go)
        {
            // The MainCamera tag is what lets Unity's Camera.main find this camera.
            go.tag = "MainCamera";
            var camera = go.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 8;
            // PlayerCamera is added after the Camera component, so the Camera is already on the
            // object when PlayerCamera is attached.
            go.AddComponent<PlayerCamera>();
            return camera;
        }

        /// <summary>A match snake prefab: SlitherMP on a node body, the player's with its controller.</summary>
        static SlitherMP SnakePrefab(string name, bool player)
        {
            // The flag is set only while the prefab's components are added, and it is cleared
            // before the snake is returned.
            EngineHost.CreatingPrefabs = true;
            var go = new GameObject(name);
            var snake = go.AddComponent<SlitherMP>();
            var body = Snake<SlitherNodeBody>(go);
            // Only the player's prefab simulates its body locally; the other snakes' bodies get
            // false.
            body.m_LocalSimulation = player;
            if (player)
                go.AddComponent<PlayerControllerMP>();
            EngineHost.CreatingPrefabs = false;
            return snake;
        }

        /// <summary>The bean field; valueScale sizes a bean by its value, whose range is the mode's.</summary>
        static void Beans(GameObject go, AnimationCurve valueScale)
        {
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            var beans = go.AddComponent<BeanManager>();
            beans.m_ValueScale = valueScale;
            // Both random-circle curves run over 0 to 1: the radius goes from 0 to 0.1, so 0.5
            // gives 0.05, and the period goes from 1 to 3.
            beans.m_RandomCircleRadius = AnimationCurve.Linear(0, 0, 1, 0.1f);
            beans.m_RandomCirclePeriod = AnimationCurve.Linear(0, 1, 1, 3);
            // Each assignment chain hands one AnimationCurve object to two fields, so the plain
            // and kill variants share a single curve and a change to one shows in both.
            beans.m_DevouredSpeed = beans.m_DevouredSpeedKill = AnimationCurve.Linear(0, 2, 1, 10);
            // Sampled at the share of the way still to go: full size when eaten, none at the head.
            beans.m_DevouredScale = beans.m_DevouredScaleKill = AnimationCurve.Linear(0, 0, 1, 1);
        }

        /// <summary>A UILobby on a screen-sized in-game canvas, whose dimmer covers the screen and takes taps.</summary>
        static UILobby InGameLobby(GameObject root)
        {
            InGameUIBuild.ScreenRoot(root);
            var lobby = Lobby(root);
            // DestroyImmediate removes the default dimmer at once rather than at the end of the
            // frame, so the replacement created next is the only Dimmer left.
            Object.DestroyImmediate(lobby.m_Dimmer.gameObject);
            lobby.m_Dimmer = InGameUIBuild.Stretch(B.Go("Dimmer", lobby.m_PopupContainer, false));
            // The Button is what makes the full-screen dimmer take taps.
            lobby.m_Dimmer.gameObject.AddComponent<Button>();
            return lobby;
        }

        /// <summary>The panels only the match has, along the top edge (the middle of the screen steers).</summary>
        static void MatchPanels(GameObject canvas, UILobby lobby, InGameUI ui)
        {
            var top = (RectTransform)B.Go("MatchPanels", ui.transform).transform;
            // Both anchors sit at the top centre (0.5, 1), and the strip is moved 60 units down
            // from there; every Place offset below counts from this point.
            top.anchorMin = top.anchorMax = new Vector2(0.5f, 1);
            top.anchoredPosition = new Vector2(0, -60);
            var root = top.transform;
            var net = B.Go("Network", root).AddComponent<InGameNetworkStatus>();
            // There are three thresholds against four sprites for each connection kind, Wifi0 to
            // Wifi3 and GPS0 to GPS3.
            net.m_Threshold = new[] { 100, 300, 1000 };
            net.m_NetworkStatesWifi = Enumerable.Range(0, 4).Select(i => new Sprite { name = "Wifi" + i }).ToArray();
            net.m_NetworkStatesGPS = Enumerable.Range(0, 4).Select(i => new Sprite { name = "GPS" + i }).ToArray();
            B.Fill(net);
            // This line comes after net is filled, because m_Wait is not assigned anywhere else in
            // this method.
            Labelled(net.m_Wait.transform, "Text", "waiting for the server");

            B.Child<Text>(root, "Info").gameObject.AddComponent<InGameInfoUI>();

            var sys = B.Go("SysInfo", root).AddComponent<InGameSysInfo>();
            sys.m_Content = B.Go("Content", sys.transform);
            sys.m_Content.AddComponent<CanvasGroup>();
            Label(sys.m_Content.transform, "Text");
            sys.m_FollowStatus = Follow(sys.m_Content.transform);

            var witness = B.Go("Witness", root).AddComponent<InGameWitnessUI>();
            witness.m_CtrlUI = B.Go("Controls", witness.transform);
            // Quit and Join sit 100 units either side of the centre, 260 units below the strip.
            MatchButton(witness.m_CtrlUI.transform, "Quit", -100, -260, witness.OnClickQuitGame);
            MatchButton(witness.m_CtrlUI.transform, "Join", 100, -260, witness.OnClickJoinGame);
            witness.m_TotalWitnessUI = B.Go("Total", witness.transform);
            witness.m_TotalWitnessText = Label(witness.m_TotalWitnessUI.transform, "Text");
            witness.m_MyWitnessUI = B.Go("Mine", witness.transform);
            witness.m_MyWitnessText = Label(witness.m_MyWitnessUI.transform, "Text");

            B.Go("Skills", root).AddComponent<InGameSkillUI>();

            // Quick chat: a player's panel and a witness's (with the flower for the watched player),
            // each shown by the bullet-screen setting.
            var confirm = NewPopup(lobby, "WordsFlowerConfirm");
            B.Add<FlowerConfirmUI>(confirm.gameObject);
            // The loop runs twice, false then true, and builds PlayerWords and then WitnessWords,
            // each with its own words panel, bullet screen and flower panel; both share the one
            // confirmation popup made above.
            foreach (bool witnessPanel in new[] { false, true })
            {
                var status = B.Go(witnessPanel ? "WitnessWords" : "PlayerWords", root).AddComponent<InGameActiveStatus>();
                status.m_WitnessPanel = witnessPanel;
                var words = B.Go("WordsPanel", status.transform).AddComponent<InGameWordsPanel>();
                words.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 10;
                words.m_InGameWordItem = B.Go("Word", words.transform);
                words.m_InGameWordItem.AddComponent<InGameWordsItem>();
                Label(words.m_InGameWordItem.transform, "Text");
                words.m_BulletScreen = Place(Labelled(status.transform, "WordsButton", "words"), -260, -40);
                words.m_ClickPanel = B.Go("ClickPanel", status.transform, false);
                // Only the witness's pass gets a flower button, at (-260, -160), under the words
                // button at (-260, -40).
                if (witnessPanel)
                    words.m_SendFlowers = Place(Flower(status.transform, confirm).gameObject, -260, -160);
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
            // The recorder's events go to the voice UI, and when playback stops the background
            // music is faded back through the static InGameUI.Inst.
            recorder.onRecordStop.AddListener(voice.OnRecordStop);
            recorder.onRecordCountDown.AddListener(voice.OnCountDown);
            recorder.onPlayStop.AddListener(() => InGameUI.Inst.FadeBGM(false));
            // The record state has two items, "free" and "busy", and the ban state has two, "ban"
            // and "unban".
            voice.m_RecordStateItem = States(voiceGo.transform, "RecordState", "free", "busy");
            voice.m_CountDownGO = B.Go("CountDown", voiceGo.transform);
            voice.m_CountDown = Label(voice.m_CountDownGO.transform, "Text");
            voice.m_PlayGO = B.Go("Playing", voiceGo.transform);
            voice.m_SpokesManName = Label(voice.m_PlayGO.transform, "Speaker");
            voice.m_BanStateitem = States(voice.m_PlayGO.transform, "Ban", "ban", "unban");
            // The speaker panel is placed at (260, -160), on the right below the Talk button at
            // (260, -40), across from the words controls on the left.
            Place(voice.m_PlayGO, 260, -160);
            // The first ban-state item gets the ban handler and the second gets the unban handler,
            // in the order the labels were passed to States.
            voice.m_BanStateitem.m_Items[0].AddComponent<Button>().onClick.AddListener(voice.OnClickBan);
            voice.m_BanStateitem.m_Items[1].AddComponent<Button>().onClick.AddListener(voice.OnClickUnBan);
            voice.m_FollowStatus = Follow(voice.m_PlayGO.transform);
            voice.m_Volume = B.Go("Volume", voiceGo.transform).AddComponent<InGameVolume>();
            // Range(1, 4) yields 1 through 4, so four level objects are made, Level1 to Level4.
            voice.m_Volume.m_GoList = Enumerable.Range(1, 4).Select(i => B.Go("Level" + i, voice.m_Volume.transform)).ToList();
            voice.m_StartRecordGO = MatchButton(voiceGo.transform, "Talk", 260, -40, voice.OnClickStartRecord).gameObject;
            voice.m_CoinCost = CoinCost();
            B.Fill(voice);
        }

        /// <summary>Where a touch finds it: an offset from the top-centre strip of match panels.</summary>
        static GameObject Place(GameObject go, float x, float y)
        {
            ((RectTransform)go.transform).anchoredPosition = new Vector2(x, y);
            // Place returns the same object so that calls can be chained; the cast above requires
            // a RectTransform on the object.
            return go;
        }

        /// <summary>
        /// Builds a labelled button at an offset from the strip and wires its click; the label is
        /// the name in lower case, so "Talk" shows "talk".
        /// </summary>
        static Button MatchButton(Transform parent, string name, float x, float y, UnityEngine.Events.UnityAction onClick)
        {
            var b = Place(Labelled(parent, name, name.ToLowerInvariant()), x, y).AddComponent<Button>();
            b.onClick.AddListener(onClick);
            return b;
        }

        /// <summary>
        /// Builds the summary page: the player's own lines, a template row under Results, a
        /// separate MVP row, and the back button, and every row shares the detail popup.
        /// </summary>
        static void Summary(InGameSummaryUI s, UIPopup detail)
        {
            var t = s.transform;
            s.m_MyName = Label(t, "MyName");
            s.m_MyRank = B.Go("MyRank", t).AddComponent<UIRankText>();
            s.m_MyRank.m_RankSprites = new List<Sprite>();
            B.Fill(s.m_MyRank);
            // The rank text is cleared after the fill step, and the sprite list starts empty.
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
            // m_Waiting is set to "..." here.
            s.m_Waiting = "...";
            var back = B.Child<Button>(t, "Back");
            back.onClick.AddListener(s.BackToLobdy);
            Label(back.transform, "Text", "Back to lobby");
        }

        /// <summary>
        /// Each result row has a rank, a follow state, sex and head icon parts, and the shared
        /// detail popup.
        /// </summary>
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
            // The sex image is given two sprite slots, both null, one for each state.
            row.m_Sex.m_Sprites = new List<Sprite> { null, null };
            row.m_HeadIcon = B.Child<RemoteTexture>(row.transform, "Icon");
            B.Fill(row);
            return row;
        }
    }
}
