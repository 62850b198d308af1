// The in-game overlay that both the tutorial and the match scene hold: InGameUI and its panels
// (steering, boost button, minimap, rank list, name tags, kill counters, countdown, respawn panel),
// laid out on a screen-sized canvas so that a touch at screen pixels lands on the panel under it.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class InGameUIBuild
    {
        /// <summary>Builds the overlay under root (a scene root, inactive while wired).</summary>
        public static InGameUI Create(GameObject root)
        {
            // The root must take the screen size first. Stretch children below copy whatever rect
            // their parent has, so a smaller root would shrink every full-screen panel.
            ScreenRoot(root);
            var music = root.AddComponent<BGMCtrl>();
            music.m_Path = "Music/BGMInGame";
            // The music is added stopped and does not play when the scene starts.
            music.m_PlayOnStart = false;
            var ui = root.AddComponent<InGameUI>();
            // A full-screen CanvasGroup lets one alpha value fade the whole black layer.
            ui.m_Black = Stretch(Build.Go("Black", root.transform)).gameObject.AddComponent<CanvasGroup>();

            // Steering covers the whole screen; the boost button lies on top of it, bottom right.
            var swipe = Stretch(Build.Go("Swiper", root.transform)).gameObject.AddComponent<SwipeController>();
            // Unity throws when a tag not defined in the project's tag list is assigned. The same
            // holds for the boost button's tag.
            swipe.tag = "Swiper";
            swipe.m_Container = Build.Go("Container", swipe.transform);
            swipe.m_Arrow = Build.Go("Arrow", swipe.m_Container.transform).GetComponent<RectTransform>();
            swipe.m_Arrow.gameObject.AddComponent<Animator>();
            swipe.m_Swiper = Build.Go("Stick", swipe.m_Container.transform).GetComponent<RectTransform>();
            swipe.m_Swiper.gameObject.AddComponent<CanvasGroup>();
            swipe.m_SwiperHandle = Build.Go("Handle", swipe.m_Swiper).GetComponent<RectTransform>();
            // There are two steering setups. The second keeps the stick fixed and visible after
            // release, offset by 200, 200.
            swipe.m_Configs = new List<SwipeController.Params>
            {
                new SwipeController.Params { m_ShowArrow = true, m_ShowSwiper = false },
                new SwipeController.Params { m_FixPosition = true, m_ShowSwiper = true, m_HideSwiperOnUp = false, m_DefaultSwiperOffset = new Vector2(200, 200) },
            };

            var boost = Corner(Build.Go("Accelerate", root.transform), 200).gameObject.AddComponent<InGameAccelarateButton>();
            boost.tag = "AccelerateButton";
            boost.m_XOffset = 150;
            boost.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 150);

            var map = Corner(Build.Go("MiniMap", root.transform), 200).gameObject.AddComponent<InGameMiniMap>();
            map.m_MiniPlayer = Build.Child<Image>(map.transform, "Player").gameObject;
            map.m_MiniDeadPlayer = Build.Child<Image>(map.transform, "Dead").gameObject;
            map.m_MiniDeadPlayer.AddComponent<CanvasGroup>();
            map.m_MiniOtherTemplate = Build.Child<Image>(map.transform, "Other").gameObject;
            map.m_RankFirstColor = Color.yellow;
            map.m_RankOtherColor = Color.white;

            var rank = Build.Go("Rank", root.transform).AddComponent<InGameRankUI>();
            rank.m_RankItemPrefab = RankItem(rank.transform);
            rank.m_MyRank = Build.Go("MyRank", rank.transform);

            // The name tag template stays a child of Names and serves as the prefab for every tag.
            var names = Stretch(Build.Go("Names", root.transform)).gameObject.AddComponent<InGameNameUI>();
            var tag = Build.Go("NameItem", names.transform).AddComponent<InGameNameItem>();
            tag.gameObject.AddComponent<CanvasGroup>();
            tag.m_NameText = Build.Child<Text>(tag.transform, "Text");
            names.m_NameItemPrefab = tag;

            var kills = Build.Go("Kills", root.transform).AddComponent<InGameKillUI>();
            kills.m_TotalKill = Build.Child<Text>(kills.transform, "Total");
            kills.m_ContinuousKill = Build.Child<Text>(kills.transform, "Continuous");

            Build.Child<Text>(root.transform, "Countdown").gameObject.AddComponent<InGameCountdown>();

            var respawn = Build.Go("ReSpawn", root.transform).AddComponent<InGameReSpawnUI>();
            respawn.m_Container = Build.Go("Panel", respawn.transform, false);
            respawn.m_Container.AddComponent<CanvasGroup>();
            var panel = respawn.m_Container.transform;
            respawn.m_Length = Build.Child<Text>(panel, "Length");
            respawn.m_Kill = Build.Child<Text>(panel, "Kill");
            respawn.m_KillerTips = Build.Child<Text>(panel, "KillerTips");
            respawn.m_ReSpawnButton = Build.Child<Button>(panel, "ReSpawnButton");
            Build.Child<Text>(respawn.m_ReSpawnButton.transform, "Text");
            respawn.m_WitnessMode = Build.Go("Witness", panel, false);
            // "{0:0}" rounds the number to no decimals, so 4.6 shows as "Play again (5)".
            respawn.m_ReSpawnFormat = "Play again ({0:0})";
            return ui;
        }

        /// <summary>A root whose rect is the screen in pixels (bottom left at 0,0).</summary>
        public static RectTransform ScreenRoot(GameObject root)
        {
            var rt = root.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(EngineHost.Settings.ScreenWidth, EngineHost.Settings.ScreenHeight);
            // The centre is placed at half the size. With a middle pivot the rect then spans
            // 0..720 by 0..1280 at the default screen size.
            rt.position = new Vector3(rt.sizeDelta.x / 2, rt.sizeDelta.y / 2, 0);
            return rt;
        }

        public static RectTransform Stretch(GameObject go)
        {
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // Anchors at the parent's corners plus a zero size delta make the rect equal the
            // parent's. Under the screen root that is the whole screen.
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
            return rt;
        }

        static RectTransform Corner(GameObject go, float size)
        {
            var rt = go.GetComponent<RectTransform>();
            // Both anchors sit on the parent's bottom left, so the size stays fixed in pixels and
            // does not follow the parent. Any position is an offset from that corner.
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.sizeDelta = new Vector2(size, size);
            return rt;
        }

        static InGameRankItem RankItem(Transform parent)
        {
            var item = Build.Go("RankItem", parent).AddComponent<InGameRankItem>();
            var rank = Build.Go("Rank", item.transform).AddComponent<UIRankText>();
            rank.m_Text = Build.Child<Text>(rank.transform, "Text");
            rank.m_Image = Build.Child<Image>(rank.transform, "Image");
            // The rank text starts with an empty sprite list.
            rank.m_RankSprites = new List<Sprite>();
            item.m_Rank = rank;
            item.m_Score = Build.Child<Text>(item.transform, "Score");
            item.m_SlitherName = Build.Child<Text>(item.transform, "Name");
            return item;
        }
    }
}
