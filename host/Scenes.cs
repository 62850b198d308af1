// The build list and what each scene holds (in place of the Unity scene files).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Returns the four fixed scenes, then each scene name found in the fifth column (index 4)
        /// of GuideTable.csv. Names keep the table's row order, and the header row is skipped. For
        /// example, rows naming Guide1, Guide1 and Guide2 add two entries, giving six scenes. The
        /// table file is read again on every call.
        /// </summary>
        public static List<string> BuildList()
        {
            var list = new List<string> { "Intro", "Loading", "Lobby", "Game" };
            // The tutorial scenes are the ones the guide table names.
            foreach (var line in File.ReadAllLines(Path.Combine(Host.Build.TablesFolder, "GuideTable.csv")).Skip(1))
            {
                var cells = CSVReader.SplitCsvLine(line);
                // Rows with fewer than five cells, or an empty fifth cell, add nothing. The
                // duplicate check uses the trimmed name, so " Guide1" and "Guide1" count as one
                // scene.
                if (cells.Length > 4 && !string.IsNullOrEmpty(cells[4]) && !list.Contains(cells[4].Trim()))
                    list.Add(cells[4].Trim());
            }
            return list;
        }

        /// <summary>
        /// Builds the objects for one scene by name. Each name that is not one of the four fixed
        /// ones goes to Tutorial, so an unknown name is built as a tutorial scene with guide ID 0.
        /// </summary>
        public static void Build(string scene)
        {
            switch (scene)
            {
                case "Intro": Intro(); break;
                case "Loading": Loading(); break;
                case "Lobby": Lobby(); break;
                // The build list calls this scene "Game", but its content comes from Match.
                case "Game": Match(); break;
                default: Tutorial(scene); break;
            }
            // Runs only after the whole scene's objects and fields have been created and set.
            Host.Build.Activate();
        }

        static void Intro()
        {
            var root = Host.Build.Root("IntroCanvas");
            Host.Build.Add<IntroUI>(root);
        }

        /// <summary>The singletons that live from the loading scene on (each keeps itself alive).</summary>
        public static void Managers()
        {
            // Every table field is filled by table name. These names are the same ones that the
            // guide table lookup in BuildList reads from disk.
            var settings = Host.Build.Add<GameSettings>(Host.Build.Root("GameSettings"));
            settings.m_SkinTable = Host.Build.Table("SkinTable");
            settings.m_RandomNameTable = Host.Build.Table("RandomNameTable");
            settings.m_ErrorTable = Host.Build.Table("ErrorTable");
            settings.m_GradeTable = Host.Build.Table("GradeTable");
            settings.m_LocalizationTable = Host.Build.Table("Localization");
            settings.m_RegionMap = Host.Build.Table("RegionMap");
            settings.m_BulletScreenTable = Host.Build.Table("BulletScreenTable");
            settings.m_SensitiveWords = Host.Build.Table("SensitiveWords");
            settings.m_GuideTable = Host.Build.Table("GuideTable");
            // Skin and glow atlases of 1024 px (blank art; SlitherNodeBody reads their UV layout).
            settings.m_SkinTexSize = settings.m_GlowTexSize = 1024;
            // The relogin target must match the "Loading" entry in BuildList. That scene is the
            // one that creates these managers.
            var http = Host.Build.Add<GameHttpManager>(Host.Build.Root("GameHttpManager"));
            http.m_ReloginScene = "Loading";
            // The wait indicator is a child of the HTTP manager and starts hidden.
            http.m_Waiting = Host.Build.Child<UIWait>(http.transform, "Wait", false);
            Host.Build.Add<StatisticsReport>(Host.Build.Root("StatisticsReport"));
            Host.Build.Add<GameNetManager>(Host.Build.Root("GameNetManager"));
            Host.Build.Add<ErrorLogger>(Host.Build.Root("ErrorLogger"));
        }

        /// <summary>A UILobby with its message box, tips and dimmer, for any scene that shows them.</summary>
        public static UILobby Lobby(GameObject root)
        {
            // Pages and Popups are separate containers under the canvas root. UILobby receives
            // both of them as its page and popup parents.
            var pages = Host.Build.Go("Pages", root.transform);
            var popups = Host.Build.Go("Popups", root.transform);
            var lobby = root.AddComponent<UILobby>();
            root.AddComponent<UITweenManager>();
            lobby.m_PageContainer = pages.transform;
            lobby.m_PopupContainer = popups.transform;
            // The message box starts hidden inside the popup container. It holds the title, the
            // message and three button labels (OK, Yes, No), each label a Text under its own
            // button object.
            var box = Host.Build.Go("MessageBox", popups.transform, false);
            box.AddComponent<UIPopup>();
            var mb = box.AddComponent<UIMessageBox>();
            mb.m_Title = Host.Build.Child<Text>(box.transform, "Title");
            mb.m_Message = Host.Build.Child<Text>(box.transform, "Message");
            mb.m_OK = Host.Build.Child<Text>(Host.Build.Go("ButtonOK", box.transform).transform, "Text");
            mb.m_Yes = Host.Build.Child<Text>(Host.Build.Go("ButtonYes", box.transform).transform, "Text");
            mb.m_No = Host.Build.Child<Text>(Host.Build.Go("ButtonNo", box.transform).transform, "Text");
            lobby.m_MessageBox = mb;
            lobby.m_TipsBox = TipsBox(root.transform, "TipsBox");
            // Runs after every explicit field above has been set on the lobby.
            Host.Build.Fill(lobby);
            return lobby;
        }

        /// <summary>Tips: a hidden item template that each tip copies and that removes itself after a while.</summary>
        static UITipsBox TipsBox(Transform parent, string name)
        {
            // TipsBox is used with the name "TipsBox" here, so the tips box sits directly under
            // the canvas root and not inside Popups.
            var tips = Host.Build.Go(name, parent).AddComponent<UITipsBox>();
            // Each tip is a copy of this hidden template. The copy removes itself through
            // DestroyOnTime, and its Text carries an Animator.
            tips.m_TipsItemTemplate = Host.Build.Go("Tip", tips.transform, false);
            tips.m_TipsItemTemplate.AddComponent<DestroyOnTime>();
            Host.Build.Child<Text>(tips.m_TipsItemTemplate.transform, "Text").gameObject.AddComponent<Animator>();
            return tips;
        }

        static void Loading()
        {
            // The managers are created first, so they exist before the loading canvas and updater
            // that run in this scene.
            Managers();
            Lobby(Host.Build.Root("LoadingCanvas"));
            var root = Host.Build.Root("Loading");
            var updater = Host.Build.Add<AssetBundleUpdater>(root);
            // Each URL is the settings' HttpBase with a path appended. The release and develop
            // URLs are the same here.
            updater.m_VersionURL = HostApp.Settings.HttpBase + "/version.xml";
            var ui = Host.Build.Add<LoadingUI>(root);
            // The scene to load next must match the "Lobby" entry in BuildList.
            ui.m_LobbyScene = "Lobby";
            ui.m_ReleaseURL = HostApp.Settings.HttpBase + "/game";
            ui.m_DevelopURL = HostApp.Settings.HttpBase + "/game";
            // Guide IDs 1 and 2 select the two lesson kinds in TutorialGuideMachine. Guide 1 is
            // steering, and any other ID is eating and boost.
            ui.m_GuideId1 = 1;
            ui.m_GuideId2 = 2;
            var slither = Host.Build.Go("LoadingSlither", root.transform);
            slither.AddComponent<MeshFilter>();
            // The material's shader is looked up by name when the scene is built.
            slither.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Slither/Loading"));
            slither.AddComponent<ShapeSampler>();
            ui.m_LoadingSlither = Host.Build.Add<LoadingSlither>(slither);
        }
    }
}
