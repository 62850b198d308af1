// The tutorial scenes that the guide table names: InGameSceneSP with its border, camera, curves and
// time limit, BeanManager, the in-game overlay, a UILobby for tips and the end screen, the player and
// computer snake prefabs, and the PlayMaker machines the scene and prefabs hold.
using System.Linq;
using GameActions;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker.Actions;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The radius sets the arena border and the spawn target (40, 40). The time limit is in the
        /// same units that GetTimeLeft reports.
        /// </summary>
        public const float TutorialRadius = 40, TutorialTimeLimit = 180;
        /// <summary>
        /// The prefabs are built on the first tutorial scene and reused by every later one. They
        /// are kept in static fields.
        /// </summary>
        static GameObject s_PlayerPrefab, s_ComputerPrefab;

        static void Tutorial(string scene)
        {
            // If the guide table is missing, or no row names this scene, guideID is 0. Then the
            // lesson takes the eating-and-boost branch, and GuideComplete receives 0.
            var info = LocalResources.GuideTable != null ? LocalResources.GuideTable.FirstOrDefault(g => g.SceneName == scene) : null;
            int guideID = info != null ? info.Id : 0;

            var camera = NewCamera(Host.Build.Root("Main Camera"));

            var sceneRoot = Host.Build.Root("InGameScene");
            var sp = sceneRoot.AddComponent<InGameSceneSP>();
            sp.m_Camera = camera;
            sp.m_Border = Host.Build.Go("Border", sceneRoot.transform).transform;
            sp.m_Radius = TutorialRadius;
            sp.m_TimeLimit = TutorialTimeLimit;
            // WidthToView maps a width of 1 to 8 and a width of 4 to 16. ScoreToWidth gives a
            // width of 2.5 at score 50, and ScoreToLength gives a length of 40 at the same score.
            // The view for that width lies between 8 and 16.
            sp.m_WidthToView = new AnimationCurve(new Keyframe(0, 8), new Keyframe(1, 8), new Keyframe(4, 16));
            sp.m_ScoreToWidth = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1), new Keyframe(50, 2.5f), new Keyframe(200, 4));
            sp.m_ScoreToLength = new AnimationCurve(new Keyframe(0, 6), new Keyframe(1, 6), new Keyframe(50, 40), new Keyframe(200, 100));
            // The machine is added empty here and filled later by TutorialSceneMachine, once the
            // prefabs exist.
            var sceneFsm = sceneRoot.AddComponent<PlayMakerFSM>();

            // The tutorial's beans are worth 0.2 to 0.3 each.
            Beans(Host.Build.Root("BeanManager"), AnimationCurve.Linear(0, 0.5f, 1, 2));

            InGameUIBuild.Create(Host.Build.Root("InGameCanvas"));
            var lobby = TutorialLobby(Host.Build.Root("GuideCanvas"), sp);
            // The marker is a UI object under the guide canvas. The guide's "You" state moves it
            // onto the player so that tips can anchor to it.
            var marker = Host.Build.Go("PlayerMarker", lobby.transform);
            var shape = Host.Build.Go("BeanShape", sceneRoot.transform).AddComponent<ShapeSampler>();
            // Six points straight up the Y axis, at 3, 5.5, 8, 10.5, 13 and 15.5. The "Eat" state
            // lays beans along them, relative to the player.
            for (int i = 0; i < 6; i++)
                shape.m_Points.Add(new Vector3(0, 3 + i * 2.5f, 0));
            shape.m_Interval = 1.2f;

            // Must run before both machines are built. They copy s_PlayerPrefab and
            // s_ComputerPrefab into FsmGameObject values when they are constructed, so on a first
            // build they would hold null.
            TutorialPrefabs();
            var guideFsm = Host.Build.Root("Guide").AddComponent<PlayMakerFSM>();
            // Each machine receives the other as a target. The scene sends "PLAYER SPAWNED" to the
            // guide, and the guide sends "GUIDE DONE" back.
            TutorialSceneMachine(sceneFsm, guideFsm, guideID);
            TutorialGuideMachine(guideFsm, sceneFsm, guideID, marker, shape);
        }

        /// <summary>The scene's machine: arena, beans, snakes, the player's lives, the clock and the end.</summary>
        static void TutorialSceneMachine(PlayMakerFSM fsm, PlayMakerFSM guide, int guideID)
        {
            // The best-fit search starts at (40, 40). Both coordinates equal the tutorial radius.
            var center = new FsmVector2 { Value = new Vector2(TutorialRadius, TutorialRadius) };
            var spawn = new FsmVector2();
            var timeLeft = new FsmFloat();
            var skins = new FsmArray { Values = new object[] { 1, 2, 3, 4, 5 } };
            // One action array is shared by Play and Dead. So bean and snake top-ups and the clock
            // keep running while the player is dead. FloatCompare fires "TIME UP" once the time
            // left drops below zero; exactly zero does not fire it.
            var live = new FsmStateAction[]
            {
                new CompensateBeansInSceneSP { compensateSlitherScore = 200f, compensateInterval = 2f },
                new CompensateSlithersInSceneSP { compensateCount = 8, skinIds = skins, slitherPrefab = new FsmGameObject { Value = s_ComputerPrefab }, bestFitSpace = 10f },
                new GetTimeLeft { store = timeLeft },
                new FloatCompare { float1 = timeLeft, float2 = 0f, lessThan = new FsmEvent("TIME UP"), everyFrame = true },
            };
            // Setup sets the border and clears the scene. It then scatters 400 beans worth 0.2 to
            // 0.3 and places 8 computer snakes within radius 25, each using one of skins 1 to 5.
            fsm.AddState("Setup",
                new SetInGameSceneBorder { radius = TutorialRadius },
                new ClearScene(),
                new InitializeBeansInSceneSP { initialCount = 400, minVal = 0.2f, maxVal = 0.3f, gaussianSigma = 5f },
                new InitializeSlithersInSceneSP { initialCount = 8, skinIds = skins, radius = 25f, slitherPrefab = new FsmGameObject { Value = s_ComputerPrefab } });
            // The new snakes join the scene's list and take their bounds over the next frames.
            fsm.AddState("Settle", new Wait { time = 0.2f });
            // The player spawns clear of the computer snakes by more than they close in a few seconds, and away from the edge.
            fsm.AddState("Spawn",
                new FindPlayerBestFitPositionSP { optimalPosition = center, bestFitSpace = 12f, safeBorderFactor = 0.7f, tryLimitCount = 12, store = spawn },
                new CreateSlitherSP { center = spawn, randomRotationMax = 360f, slitherPrefab = new FsmGameObject { Value = s_PlayerPrefab } },
                new SendEvent { target = guide, eventName = "PLAYER SPAWNED" });
            // Play and Dead run the same actions and differ only in their exits. Only Dead answers
            // "PLAYER RESPAWN", which leads back through Spawn.
            fsm.AddState("Play", live);
            fsm.AddState("Dead", live);
            // Time up skips the guide's Done, so the end hides the tip itself.
            fsm.AddState("Complete", new ShowUITipsDialog { show = false }, new GuideComplete { guideID = guideID });
            fsm.AddState("End", new GameEnd());
            // Setup, Settle and Spawn chain on the finished event. Spawn reaches Play only after
            // the guide has been told the player spawned.
            fsm.AddTransition("Setup", Fsm.FinishedEvent, "Settle");
            fsm.AddTransition("Settle", Fsm.FinishedEvent, "Spawn");
            fsm.AddTransition("Spawn", Fsm.FinishedEvent, "Play");
            fsm.AddTransition("Play", "PLAYER DIE", "Dead");
            fsm.AddTransition("Dead", "PLAYER RESPAWN", "Spawn");
            fsm.AddTransition("Play", "TIME UP", "Complete");
            // Either the clock or the guide can end the match, from Play or from Dead alike.
            fsm.AddTransition("Dead", "TIME UP", "Complete");
            fsm.AddTransition("Play", "GUIDE DONE", "Complete");
            fsm.AddTransition("Dead", "GUIDE DONE", "Complete");
            // Complete runs its two actions and then moves to End. End calls GameEnd.
            fsm.AddTransition("Complete", Fsm.FinishedEvent, "End");
        }

        /// <summary>
        /// The lesson: tips anchored to the panel they teach, each step waiting for the user.
        /// Guide 1 teaches steering with both layouts; the others teach eating and the boost.
        /// </summary>
        static void TutorialGuideMachine(PlayMakerFSM fsm, PlayMakerFSM scene, int guideID, GameObject marker, ShapeSampler shape)
        {
            // One "NEXT" event advances every step of the lesson. Each step decides on its own
            // what raises it.
            var next = new FsmEvent("NEXT");
            var player = new FsmGameObject();
            var target = new FsmGameObject();
            // Holds the player's swiper type from before the joystick step, so that Restore can
            // put it back.
            var saved = new FsmInt();
            fsm.AddState("Begin", new Wait { time = 1f });
            if (guideID == 1)
            {
                fsm.AddState("Steer",
                    new FindWithTagInUI { withTag = new FsmString { Value = "Swiper" }, store = target },
                    TutorialTip("Swipe anywhere to steer your snake", target),
                    new UITriggerEvent { gameObject = target, onPointerUp = next });
                fsm.AddState("Joystick",
                    new GetSwiperType { store = saved },
                    new SetSwiperType { swiperType = (int)SwiperInputType.Joysitk },
                    TutorialTip("Now try the joystick", target),
                    new UITriggerEvent { gameObject = target, onPointerUp = next });
                fsm.AddState("Restore", new SetSwiperType { swiperType = saved });
                fsm.AddTransition("Begin", Fsm.FinishedEvent, "Steer");
                fsm.AddTransition("Steer", "NEXT", "Joystick");
                fsm.AddTransition("Joystick", "NEXT", "Restore");
                // The "Done" state is added after both branches, so this transition and the one
                // into Done at Boost refer to it by name before it exists.
                fsm.AddTransition("Restore", Fsm.FinishedEvent, "Done");
            }
            else
            {
                var markerPos = new FsmVector3();
                var score = new FsmFloat();
                // Finds the player snake and puts the marker on its UI-world position. It shows
                // "This is you" there, and NEXT fires after 3 seconds.
                fsm.AddState("You",
                    new FindSlither { isPlayer = true, store = player },
                    new GetSlitherPositionUIWorld { slither = player, store = markerPos },
                    new SetPosition { gameObject = new FsmGameObject { Value = marker }, vector = markerPos },
                    TutorialTip("This is you", new FsmGameObject { Value = marker }),
                    new Wait { time = 3f, finishEvent = next });
                // Lays beans worth 0.3 each along the shape, ahead of the player. NEXT fires once
                // the player's score is over 300.
                fsm.AddState("Eat",
                    new FindSlither { isPlayer = true, store = player },
                    new GenerateBeansFromShapeSP { shape = new FsmObject { Value = shape }, playerRelative = true, minVal = 0.3f, maxVal = 0.3f },
                    TutorialTip("Eat the beans ahead to grow", new FsmGameObject { Value = marker }),
                    new GetSlitherScore { slither = player, store = score },
                    new FloatCompare { float1 = score, float2 = 300f, greaterThan = next, everyFrame = true });
                // The step advances on a pointer down on the button tagged "AccelerateButton", not
                // on release.
                fsm.AddState("Boost",
                    new FindWithTagInUI { withTag = new FsmString { Value = "AccelerateButton" }, store = target },
                    TutorialTip("Hold this button to speed up", target),
                    new UITriggerEvent { gameObject = target, onPointerDown = next });
                fsm.AddTransition("Begin", Fsm.FinishedEvent, "You");
                fsm.AddTransition("You", "NEXT", "Eat");
                // After a respawn, Eat re-enters itself. This finds the new player snake and lays
                // the beans again for it.
                fsm.AddTransition("Eat", "PLAYER SPAWNED", "Eat");
                fsm.AddTransition("Eat", "NEXT", "Boost");
                fsm.AddTransition("Boost", "NEXT", "Done");
            }
            // Hides the tip and tells the scene the lesson is over. The scene then moves to
            // Complete.
            fsm.AddState("Done", new ShowUITipsDialog { show = false }, new SendEvent { target = scene, eventName = "GUIDE DONE" });
        }

        static ShowUITipsDialog TutorialTip(string message, FsmGameObject anchor)
        {
            // Every tip sits 40 units above its anchor.
            return new ShowUITipsDialog { show = true, message = new FsmString { Value = message }, offset = new FsmVector2 { Value = new Vector2(0, 40) }, anchorTarget = anchor };
        }

        /// <summary>A UILobby for the tip dialog and the end screen (complete, reward, grade-up).</summary>
        static UILobby TutorialLobby(GameObject root, InGameSceneSP sp)
        {
            var lobby = InGameLobby(root);

            // The tips dialog starts hidden, stretched across the guide canvas. Its text lives
            // inside Frame, which is a sibling of Anchor.
            var tips = Host.Build.Go("TipsDialog", root.transform, false);
            tips.AddComponent<CanvasGroup>();
            InGameUIBuild.Stretch(tips);
            var dialog = tips.AddComponent<UITipsDialog>();
            dialog.m_Anchor = Host.Build.Go("Anchor", tips.transform).GetComponent<RectTransform>();
            dialog.m_Frame = Host.Build.Go("Frame", tips.transform).GetComponent<RectTransform>();
            dialog.m_Text = Host.Build.Child<Text>(dialog.m_Frame, "Text");
            lobby.m_TipsDialog = dialog;

            // The end screen starts hidden. The listener added at the end of this method shows it
            // when the scene's game ends.
            var over = Host.Build.Go("GuideOver", root.transform, false).AddComponent<InGameOverGuideUI>();
            over.m_Complete = Host.Build.Go("Complete", over.transform);
            over.m_GuideName = Host.Build.Child<Text>(over.m_Complete.transform, "GuideName");
            over.m_SelfRankText = Host.Build.Child<Text>(over.m_Complete.transform, "Rank");
            over.m_Reward = Host.Build.Go("Reward", over.transform);
            over.m_RewardParams = new InGameOverGuideUI.RewardParqams
            {
                m_Coin = Host.Build.Go("Coin", over.m_Reward.transform),
                m_Diamond = Host.Build.Go("Diamond", over.m_Reward.transform),
            };
            over.m_RewardParams.m_CoinNum = Host.Build.Child<Text>(over.m_RewardParams.m_Coin.transform, "Num");
            over.m_RewardParams.m_DiamondNum = Host.Build.Child<Text>(over.m_RewardParams.m_Diamond.transform, "Num");
            over.m_GradeUp = Host.Build.Go("GradeUp", over.transform);
            // The old and new grade displays both sit under the GradeUp object.
            over.m_GradeUpParams = new InGameOverGuideUI.GradeUpParams { m_OldGrade = Grade(over.m_GradeUp.transform, "Old"), m_NewGrade = Grade(over.m_GradeUp.transform, "New") };
            over.m_ContinueButton = Host.Build.Child<Button>(over.transform, "Continue");
            over.m_ContinueButton.onClick.AddListener(over.OnContinueClicked);
            over.m_GradeGuideID = 2;
            over.m_GradeShown = 2;
            // Ending the end screen calls BackToLobby on a component added to the same object.
            over.OnEnd.AddListener(over.gameObject.AddComponent<BackToLobbyCallback>().BackToLobby);
            // The scene's OnGameEnd opens the end screen.
            sp.OnGameEnd.AddListener(() => over.gameObject.SetActive(true));
            return lobby;
        }

        /// <summary>
        /// The player (SlitherSP + PlayerControllerSP) and the computer snake (SlitherSP +
        /// SlitherController + its machine), made once as prefab assets that Instantiate copies.
        /// </summary>
        static void TutorialPrefabs()
        {
            // The prefabs are built only once. Both must already exist for the build to be
            // skipped.
            if (s_PlayerPrefab != null && s_ComputerPrefab != null)
                return;
            // The flag is set only while the prefabs are being made. The finally block clears it
            // even when a build step throws.
            EngineHost.CreatingPrefabs = true;
            try
            {
                s_PlayerPrefab = TutorialSnake("Player");
                // The player is driven by PlayerControllerSP. The computer snake gets a
                // SlitherController and its own wander machine.
                s_PlayerPrefab.AddComponent<PlayerControllerSP>();
                s_ComputerPrefab = TutorialSnake("Computer");
                s_ComputerPrefab.AddComponent<SlitherController>();
                TutorialComputerMachine(s_ComputerPrefab.AddComponent<PlayMakerFSM>());
            }
            finally { EngineHost.CreatingPrefabs = false; }
        }

        static GameObject TutorialSnake(string name)
        {
            var go = new GameObject(name);
            var body = Snake<SlitherNodeBody>(go);
            // Both the player and the computer prefabs use skin 1.
            body.m_SkinID = 1;
            // The body is simulated here, not received: it is drawn where it is, with no easing.
            body.m_LinearInterpolation = body.m_AngularInterpolation = 0;
            go.AddComponent<SlitherSP>();
            return go;
        }

        /// <summary>A computer snake wanders, turns away from what lies ahead, and now and then zigzags.</summary>
        static void TutorialComputerMachine(PlayMakerFSM fsm)
        {
            // Each event is built once and shared by the states that raise it. "ZIGZAG" is made
            // inline because only Wander raises it.
            var collide = new FsmEvent("COLLIDE");
            var done = new FsmEvent("DONE");
            // Wander turns away when anything lies within 2 units ahead, and switches to zigzag
            // after 6 seconds. Turn lasts 1 second and Zigzag 2 seconds, and both then return to
            // Wander.
            fsm.AddState("Wander",
                new SlitherAIWander(),
                new SlitherCollisionDetect { aheadDistance = 2f, onCollisionDetect = collide },
                new Wait { time = 6f, finishEvent = new FsmEvent("ZIGZAG") });
            fsm.AddState("Turn", new SlitherAITurn(), new Wait { time = 1f, finishEvent = done });
            fsm.AddState("Zigzag",
                new SlitherAISlithering(),
                new SlitherCollisionDetect { aheadDistance = 2f, onCollisionDetect = collide },
                new Wait { time = 2f, finishEvent = done });
            fsm.AddTransition("Wander", "COLLIDE", "Turn");
            fsm.AddTransition("Wander", "ZIGZAG", "Zigzag");
            fsm.AddTransition("Zigzag", "COLLIDE", "Turn");
            fsm.AddTransition("Turn", "DONE", "Wander");
            fsm.AddTransition("Zigzag", "DONE", "Wander");
        }
    }
}
