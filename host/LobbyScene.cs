// The lobby scene ("Lobby"): the root UI with UILobby, GameLobbyUI and BGMCtrl, the home panel, every page
// and popup under the lobby's containers (list templates as hidden scene children, as the code hides
// them itself), EnterMainGame, and the lobby's managers (sounds, textures, uploads, skin preview, day rollover).
using System.Collections.Generic;
using System.Linq;
using GameMessages;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using B = Host.Build;

namespace Host
{
    public static partial class Scenes
    {
        static void Lobby()
        {
            var root = B.Root("LobbyCanvas");
            var lobby = Lobby(root);
            // Every page and popup is made before any wiring, because panels refer to each other.
            // Skin items point at buyConfirm, detail at flowerConfirm, and rank rows at both space
            // pages.
            UIPage store = NewPage(lobby, "StorePage"), social = NewPage(lobby, "SocialPage"), ranks = NewPage(lobby, "RanksPage"),
                mySpace = NewPage(lobby, "MySpacePage"), otherSpace = NewPage(lobby, "OtherSpacePage"), photos = NewPage(lobby, "PhotoPage"), otherPhotos = NewPage(lobby, "OtherPhotoPage"),
                share = NewPage(lobby, "SharePage"), advice = NewPage(lobby, "AdvicePage"), setting = NewPage(lobby, "SettingPage"), account = NewPage(lobby, "AccountPage");
            UIPopup notice = NewPopup(lobby, "Notice"), summary = NewPopup(lobby, "GradeSummary"), gradeInfo = NewPopup(lobby, "GradeInfo"),
                buyConfirm = NewPopup(lobby, "BuySkinConfirm"), flowerConfirm = NewPopup(lobby, "FlowerConfirm"), flowerRank = NewPopup(lobby, "FlowerRank"),
                detail = NewPopup(lobby, "PlayerDetail"), login = NewPopup(lobby, "AccountLogin"), rename = NewPopup(lobby, "ChangeAccountName"),
                password = NewPopup(lobby, "ChangePassword"), reget = NewPopup(lobby, "ReGetShareReward"), black = NewPopup(lobby, "Black");

            // Home: nickname, start buttons, today's top one, banners.
            var home = B.Go("Home", root.transform);
            // The home that Lobby(root) made is destroyed at once, not at frame end, and only then
            // is m_Home pointed at the new one. Reversing these two steps would destroy the new
            // home.
            Object.DestroyImmediate(lobby.m_Home.gameObject);
            lobby.m_Home = (RectTransform)home.transform;
            var ui = root.AddComponent<GameLobbyUI>();
            ui.m_NameField = Field(home.transform, "NameField");
            // The typed text is ignored here. SaveNickName reads the field itself when editing
            // ends.
            ui.m_NameField.onEndEdit.AddListener(_ => ui.SaveNickName());
            ui.m_ButtonsPanel = B.Go("Buttons", home.transform);
            ui.m_SharingButton = B.Go("ShareButton", ui.m_ButtonsPanel.transform);
            ui.m_TopOneContainer = B.Go("TopOne", home.transform);
            ui.m_TopOneInfo = Label(ui.m_TopOneContainer.transform, "Text");
            ui.m_TopOneContainer.AddComponent<Button>().onClick.AddListener(ui.OnTopOneClicked);
            // The top one entry opens a space page as well as calling OnTopOneClicked.
            SpaceButton(ui.m_TopOneContainer, mySpace, otherSpace);
            ui.m_NoticeUI = notice;
            ui.m_GradeSummaryUI = summary;
            B.Fill(ui);
            var status = B.Go("ModuleStatus", home.transform).AddComponent<ModuleStatusTip>();
            status.m_FansTipContainer = B.Go("NewFans", status.transform);
            status.m_FansTipText = Label(status.m_FansTipContainer.transform, "Text");
            status.m_FlowerTipContainer = B.Go("NewFlowers", status.transform);
            status.m_FlowerTipText = Label(status.m_FlowerTipContainer.transform, "Text");
            // GameLobbyUI plays the lobby music as the settings say; it does not start on its own.
            var music = root.AddComponent<BGMCtrl>();
            // The lobby music is added stopped.
            music.m_Path = "Music/BGMLobby";
            music.m_PlayOnStart = false;

            var enter = B.Go("EnterMainGame", root.transform).AddComponent<EnterMainGame>();
            // The wait indicator starts hidden under EnterMainGame.
            enter.m_Wait = B.Child<UIWait>(enter.transform, "Wait", false);
            enter.m_Black = black;
            // EnterMainGame loads the scene named "Game".
            enter.m_GameScene = "Game";
            // The black popup fades through its alpha tween.
            black.gameObject.AddComponent<UITweenAlpha>();

            // Popups.
            var noticeUI = notice.gameObject.AddComponent<NoticeUI>();
            // NoticeUI shows or hides this label's object as a whole.
            noticeUI.m_Content = Label(notice.transform, "Content").gameObject;
            // Each contact object is named by its type, e.g. "Contact1", so the two stay distinct
            // children.
            Contact(notice.transform, ContactText.ContactType.Contact1);
            Contact(notice.transform, ContactText.ContactType.Contact2);

            var summaryUI = summary.gameObject.AddComponent<GradeSummaryUI>();
            summaryUI.m_LastGradeSummary = Grade(summary.transform, "LastGrade");
            summaryUI.m_NewGradeSummary = Grade(summary.transform, "NewGrade");
            summaryUI.m_GradeInfoUI = gradeInfo;
            B.Fill(summaryUI);
            var gradeInfoUI = gradeInfo.gameObject.AddComponent<GradeInfoUI>();
            gradeInfoUI.m_GradeStars = Stars(gradeInfo.transform);
            B.Fill(gradeInfoUI);

            var buy = buyConfirm.gameObject.AddComponent<BuySkinConfirmUI>();
            buy.m_SkinName = Label(buyConfirm.transform, "SkinName");
            buy.m_CostNum = Cost(buyConfirm.transform);
            B.Add<FlowerConfirmUI>(flowerConfirm.gameObject);

            var detailUI = detail.gameObject.AddComponent<PlayerDetailUI>();
            detailUI.m_PlayerInfo = Info(detail.transform);
            detailUI.m_PlayerSpaceButton = SpaceButton(B.Go("SpaceButton", detail.transform), mySpace, otherSpace);
            detailUI.m_FollowStateItem = Follow(detail.transform);
            detailUI.m_FlowerButton = Flower(detail.transform, flowerConfirm);

            var rank = flowerRank.gameObject.AddComponent<FlowerRankUI>();
            // Turning the page marks the flower rank dirty, so its list refills.
            rank.m_PageSelector = Pager(flowerRank.transform, rank.MarkDirty);
            rank.m_Content = B.Go("Content", flowerRank.transform).transform;
            rank.m_Empty = Labelled(flowerRank.transform, "Empty", "-");
            rank.m_NoneEmpty = B.Go("List", flowerRank.transform);
            // The row template stays a child of the popup. Items are copied from it, and it is
            // passed false like the other templates.
            var flowerItem = B.Go("FlowerItem", flowerRank.transform, false).AddComponent<FlowerRankItem>();
            flowerItem.m_AccountIcon = B.Child<RemoteTexture>(flowerItem.transform, "Icon");
            flowerItem.m_SexImage = B.Child<UIStateImage>(flowerItem.transform, "Sex");
            flowerItem.m_PlayerDetailUI = detail;
            B.Fill(flowerItem);
            rank.m_ItemTemplate = flowerItem;
            B.Fill(rank);

            var loginUI = login.gameObject.AddComponent<AccountLoginUI>();
            loginUI.m_PasswordLogin = B.Go("PasswordPanel", login.transform);
            loginUI.m_Account = Field(loginUI.m_PasswordLogin.transform, "Account");
            // Password fields mask what is typed.
            loginUI.m_Password = Field(loginUI.m_PasswordLogin.transform, "Password", true);
            loginUI.m_PhoneAuthCodeLogin = B.Go("PhonePanel", login.transform);
            loginUI.m_Phone = Field(loginUI.m_PhoneAuthCodeLogin.transform, "Phone");
            loginUI.m_PhoneAuthCode = Field(loginUI.m_PhoneAuthCodeLogin.transform, "Code");
            loginUI.m_NewPassword = Field(loginUI.m_PhoneAuthCodeLogin.transform, "NewPassword", true);

            var renameUI = rename.gameObject.AddComponent<ChangeAccountNameUI>();
            renameUI.m_Normal = B.Go("WithCode", rename.transform);
            renameUI.m_NewAccount = Field(renameUI.m_Normal.transform, "NewAccount");
            renameUI.m_PhoneAuthCode = Field(renameUI.m_Normal.transform, "Code");
            renameUI.m_FirstTime = B.Go("Free", rename.transform);
            renameUI.m_NewAccountFirstTime = Field(renameUI.m_FirstTime.transform, "NewAccount");
            B.Fill(renameUI);
            var passwordUI = password.gameObject.AddComponent<ChangePasswordUI>();
            passwordUI.m_PhoneAuthCode = Field(password.transform, "Code");
            passwordUI.m_NewPassword = Field(password.transform, "NewPassword", true);
            B.Fill(passwordUI);
            B.Add<ReGetShareRewardUI>(reget.gameObject);

            // Pages.
            var storeUI = B.Add<StoreUI>(store.gameObject);
            // Skin rows go into this Content object.
            var skins = B.Go("Skins", store.transform).AddComponent<StoreSkinUI>();
            skins.m_Content = B.Go("Content", skins.transform).transform;
            // The skin row is a hidden template. StoreSkinUI copies it into Content.
            var item = B.Go("SkinItem", skins.transform, false);
            B.Add<UISelectableButton>(item);
            var skin = item.AddComponent<StoreSkinItem>();
            skin.m_SkinName = Label(item.transform, "Name");
            skin.m_CostNum = Cost(item.transform);
            skin.m_ExpiredTime = B.Go("Expire", item.transform);
            var expiry = B.Child<UITimeText>(skin.m_ExpiredTime.transform, "Time");
            expiry.m_Format = "{0}{1} left";
            expiry.m_Day = "d";
            expiry.m_Hour = "h";
            expiry.m_Minute = "min";
            expiry.m_Second = "s";
            skin.m_OwnedState = Labelled(item.transform, "Owned", "owned");
            skin.m_UsingState = Labelled(item.transform, "Using", "in use");
            skin.m_BuyState = Labelled(item.transform, "Buy", "buy");
            skin.m_Preview = B.Child<RawImage>(item.transform, "Preview");
            // Previews are shown at 128 by 128 pixels.
            skin.m_Preview.rectTransform.sizeDelta = new Vector2(128, 128);
            skin.m_BuyConfirm = buyConfirm;
            B.Fill(skin);
            skins.m_ItemPrefab = skin;

            var socialUI = social.gameObject.AddComponent<SocialUI>();
            socialUI.m_TabPage = B.Go("Tabs", social.transform).AddComponent<UITabPage>();
            // There is one tab per follow type, each named by the enum's text, e.g. "FOLLOW", with
            // its view named "FOLLOWView".
            foreach (FollowType type in new[] { FollowType.FOLLOW, FollowType.FANS, FollowType.SEARCH })
                socialUI.m_TabPage.m_Buttons.Add(Tab(socialUI.m_TabPage.transform, type.ToString(), SocialView(social.transform, type, mySpace, otherSpace)));
            B.Fill(socialUI);

            var ranksUI = ranks.gameObject.AddComponent<RanksUI>();
            ranksUI.m_RanksButtonTabPage = B.Go("Kinds", ranks.transform).AddComponent<UITabPage>();
            ranksUI.m_RanksViewTabPage = B.Go("Views", ranks.transform).AddComponent<UITabPage>();
            // Rank types are grouped by the text before the first '_'. GRADE_RANK and
            // GRADE_LAST_RANK both fall under "GRADE", and a name with no '_' forms its own group.
            // Groups keep the order in which their first member appears, and enum values come in
            // value order.
            foreach (var kind in System.Enum.GetValues(typeof(RankType)).Cast<RankType>().GroupBy(t => t.ToString().Split('_')[0]))
            {
                var panel = B.Go(kind.Key, ranksUI.m_RanksButtonTabPage.transform, false);
                ranksUI.m_RanksButtonTabPage.m_Buttons.Add(Tab(ranksUI.m_RanksButtonTabPage.transform, kind.Key, panel));
                foreach (RankType type in kind)
                    ranksUI.m_RanksViewTabPage.m_Buttons.Add(Tab(panel.transform, type.ToString(), RankView(ranksUI.m_RanksViewTabPage.transform, type, mySpace, otherSpace)));
            }

            // Each space page has its own photo page: another player's list stays on the other's.
            Space(mySpace, photos, gradeInfo, flowerRank, flowerConfirm);
            Space(otherSpace, otherPhotos, gradeInfo, flowerRank, flowerConfirm);
            Photos(photos);
            Photos(otherPhotos);

            var shareUI = share.gameObject.AddComponent<ShareUI>();
            shareUI.m_TabPage = B.Go("Tabs", share.transform).AddComponent<UITabPage>();
            var sharePanel = B.Go("SharePanel", share.transform, false);
            shareUI.m_ShareLink = Field(sharePanel.transform, "ShareLink");
            shareUI.m_TwoDimension = B.Child<RemoteTexture>(sharePanel.transform, "QRCode");
            shareUI.m_NowShareInfo = Label(sharePanel.transform, "Today");
            shareUI.m_AllShareInfo = Label(sharePanel.transform, "All");
            var exchangePanel = B.Go("ExchangePanel", share.transform, false);
            shareUI.m_ExchangeCodeLink = Field(exchangePanel.transform, "ExchangeCode");
            // The share tabs are kept on ShareUI and also listed on the tab page, in the order
            // Share, Exchange.
            shareUI.m_ShareButton = Tab(shareUI.m_TabPage.transform, "Share", sharePanel);
            shareUI.m_ExchangeButton = Tab(shareUI.m_TabPage.transform, "Exchange", exchangePanel);
            shareUI.m_TabPage.m_Buttons.Add(shareUI.m_ShareButton);
            shareUI.m_TabPage.m_Buttons.Add(shareUI.m_ExchangeButton);

            var adviceUI = advice.gameObject.AddComponent<AdviceUI>();
            adviceUI.m_Advice = Field(advice.transform, "Advice");
            B.Fill(adviceUI);

            var settingUI = setting.gameObject.AddComponent<SettingUI>();
            settingUI.m_MusicToggle = ToggleButton(setting.transform, "Music", settingUI.OnMusicToggleChange);
            settingUI.m_QualityToggle = ToggleButton(setting.transform, "Quality", settingUI.OnQualityToggleChange);
            settingUI.m_HandleSwitch = ToggleButton(setting.transform, "Hand", settingUI.OnHandSwitchChange);
            settingUI.m_BulletScreenToggleButton = ToggleButton(setting.transform, "BulletScreen", settingUI.OnBulletScreenSwitchChange);
            settingUI.m_VoiceChatToggleButton = ToggleButton(setting.transform, "VoiceChat", settingUI.OnVoiceChatSwitchChange);
            settingUI.m_SwiperToggleButton = ToggleButton(setting.transform, "Swiper", settingUI.OnSwiperChange);
            B.Fill(settingUI);

            Account(account, login);

            // The lobby's managers.
            B.Add<EventSystem>(B.Root("EventSystem"));
            B.Add<SoundManager>(B.Root("SoundManager"));
            var textures = B.Add<RemoteTextureManager>(B.Root("RemoteTextureManager"));
            // The mask texture is 4 by 4 pixels.
            textures.m_AlphaMask = new Texture2D(4, 4);
            // 16 colours fill exactly the 4 by 4 = 16 pixels of the mask.
            textures.m_AlphaMask.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
            var uploads = B.Root("GameUploadManager").AddComponent<GameUploadManager>();
            // The upload manager's wait indicator starts hidden.
            uploads.m_Waiting = B.Child<UIWait>(uploads.transform, "Wait", false);
            B.Add<OverDayChecker>(B.Root("OverDayChecker"));
            B.Add<QuitChecker>(B.Root("QuitChecker"));
            var preview = B.Root("SkinPreview").AddComponent<SkinPreview>();
            preview.m_Camera = B.Child<Camera>(preview.transform, "Camera");
            var snake = B.Go("Slither", preview.transform);
            // The preview snake is built as a plain SlitherBody, then given SlitherPreview on the
            // same object.
            B.Fill(Snake<SlitherBody>(snake));
            preview.m_SlitherPreview = snake.AddComponent<SlitherPreview>();
        }

        /// <summary>
        /// Pages start hidden under the lobby's page container. Popups work the same way under the
        /// popup container.
        /// </summary>
        static UIPage NewPage(UILobby lobby, string name) { return B.Go(name, lobby.m_PageContainer, false).AddComponent<UIPage>(); }

        static UIPopup NewPopup(UILobby lobby, string name) { return B.Go(name, lobby.m_PopupContainer, false).AddComponent<UIPopup>(); }

        static Text Label(Transform parent, string name, string text = "")
        {
            var t = B.Child<Text>(parent, name);
            // Labels start with empty text unless a caption is given.
            t.text = text;
            return t;
        }

        /// <summary>An object shown or hidden by the code, with a caption so `show` tells its state.</summary>
        static GameObject Labelled(Transform parent, string name, string text)
        {
            var go = B.Go(name, parent);
            Label(go.transform, "Text", text);
            return go;
        }

        /// <summary>An input field with its label, which shows what is typed (stars for a password).</summary>
        static InputField Field(Transform parent, string name, bool password = false)
        {
            var f = B.Go(name, parent).AddComponent<InputField>();
            // The field shows what is typed through this child label.
            f.textComponent = Label(f.transform, "Text");
            // Password shows stars in place of the characters. All other fields are standard text.
            f.contentType = password ? InputField.ContentType.Password : InputField.ContentType.Standard;
            return f;
        }

        /// <summary>A snake's body on go: an animator, the head with its sprite, the body and glow meshes.</summary>
        static T Snake<T>(GameObject go) where T : SlitherBody
        {
            go.AddComponent<Animator>();
            var body = go.AddComponent<T>();
            body.m_Head = B.Go("Head", go.transform).transform;
            B.Go("Sprite", body.m_Head).AddComponent<SpriteRenderer>();
            body.m_BodyObject = MeshObject(go.transform, "Body");
            body.m_GlowObject = MeshObject(go.transform, "Glow");
            return body;
        }

        static GameObject MeshObject(Transform parent, string name)
        {
            var go = B.Go(name, parent);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            return go;
        }

        static UITabButton Tab(Transform parent, string name, GameObject content)
        {
            // The tab's caption is its name, and clicking it shows the given content.
            var tab = B.Child<UITabButton>(parent, name);
            tab.m_Text.text = name;
            tab.m_TabContent = content;
            return tab;
        }

        static UIPageSelector Pager(Transform parent, UnityAction onChanged)
        {
            var pager = B.Child<UIPageSelector>(parent, "Pager");
            // The listener runs on every page change.
            pager.OnPageChanged.AddListener(onChanged);
            return pager;
        }

        static UIStateItem States(Transform parent, string name, params string[] labels)
        {
            var s = B.Go(name, parent).AddComponent<UIStateItem>();
            // Items follow the order of the labels, so the first label is state 0. The online item
            // lists "offline" before "online", and WatchAndJoin lists "not in game" first.
            s.m_Items = labels.Select(l => Labelled(s.transform, l, l)).ToList();
            return s;
        }

        static UIToggleButton ToggleButton(Transform parent, string name, UnityAction onChange)
        {
            var t = B.Child<UIToggleButton>(parent, name);
            t.m_Text.text = name;
            // The handler runs on each click.
            t.onButtonClicked.AddListener(onChange);
            return t;
        }

        static UIProgressImage Stars(Transform parent) { return B.Child<UIProgressImage>(parent, "Stars"); }

        static GradeItem Grade(Transform parent, string name = "Grade")
        {
            var g = B.Go(name, parent).AddComponent<GradeItem>();
            g.m_GradeStars = Stars(g.transform);
            B.Fill(g);
            return g;
        }

        static StoreItemCost Cost(Transform parent)
        {
            var c = B.Go("Cost", parent).AddComponent<StoreItemCost>();
            Label(c.transform, "Text");
            B.Child<UIStateImage>(c.transform, "Currency");
            return c;
        }

        static PlayerSpaceButton SpaceButton(GameObject go, UIPage mySpace, UIPage otherSpace)
        {
            var b = go.AddComponent<PlayerSpaceButton>();
            b.m_MySpaceUI = mySpace;
            b.m_OtherSpaceUI = otherSpace;
            return b;
        }

        static FollowStateItem Follow(Transform parent)
        {
            var f = B.Go("FollowState", parent).AddComponent<FollowStateItem>();
            f.m_ToFollowStatus = Labelled(f.transform, "Follow", "follow");
            f.m_FollowedStatus = Labelled(f.transform, "Followed", "following");
            return f;
        }

        static FlowerButton Flower(Transform parent, UIPopup confirm)
        {
            var f = B.Go("FlowerButton", parent).AddComponent<FlowerButton>();
            B.Child<Button>(f.transform, "Button");
            f.m_FlowerConfirmUI = confirm;
            f.m_CoinCost = CoinCost();
            return f;
        }

        /// <summary>The floating "-cost" label, a prefab.</summary>
        static GameObject CoinCost()
        {
            // The flag is on only while this object and its text child are made, and it is reset
            // before returning. An exception in between would leave it on for everything built
            // after. Each Flower call builds its own CoinCost at top level, with a null parent.
            EngineHost.CreatingPrefabs = true;
            var go = B.Go("CoinCost", null);
            B.Child<Text>(go.transform, "Text");
            go.AddComponent<DestroyOnTime>();
            EngineHost.CreatingPrefabs = false;
            return go;
        }

        static PlayerInfoUI Info(Transform parent)
        {
            var info = B.Go("PlayerInfo", parent).AddComponent<PlayerInfoUI>();
            info.m_AccountIcon = B.Child<RemoteTexture>(info.transform, "Icon");
            info.m_Grade = Grade(info.transform);
            info.m_SexImage = B.Child<UIStateImage>(info.transform, "Sex");
            B.Fill(info);
            return info;
        }

        static void Contact(Transform parent, ContactText.ContactType type)
        {
            var go = B.Go(type.ToString(), parent);
            go.AddComponent<Button>();
            Label(go.transform, "Text");
            go.AddComponent<ContactText>().m_ContactType = type;
        }

        static GameObject Viewport(Transform parent, out Transform content)
        {
            var port = B.Go("Viewport", parent);
            ((RectTransform)port.transform).sizeDelta = new Vector2(600, 800);
            content = B.Go("Content", port.transform).transform;
            return port;
        }

        static GameObject SocialView(Transform parent, FollowType type, UIPage mySpace, UIPage otherSpace)
        {
            // The view is named by its type, e.g. "FANSView", and starts hidden.
            var view = B.Go(type + "View", parent, false).AddComponent<SocialViewUI>();
            view.m_FollowType = type;
            Viewport(view.transform, out view.m_Content);
            // The search view takes a name field and has no pager. The follow and fans views get a
            // pager that clears their items when the page changes.
            if (type == FollowType.SEARCH)
                view.m_SearchAccountName = Field(view.transform, "SearchName");
            else
                view.m_PageSelector = Pager(view.transform, view.ClearItems);
            var template = B.Go("SocialItem", view.transform, false);
            var row = B.Go("Row", template.transform).transform;
            var item = template.AddComponent<SocialItem>();
            item.m_AccountName = Label(row, "Name");
            item.m_Icon = B.Child<RemoteTexture>(row, "Icon");
            item.m_Region = Label(row, "Region");
            // State 0 is "offline" and state 1 is "online".
            item.m_OnlineStatus = States(row, "Online", "offline", "online");
            item.m_Grade = Grade(row);
            item.m_Sex = B.Child<UIStateImage>(row, "Sex");
            item.m_FriendFlag = Labelled(row, "Friend", "friend");
            item.m_FollowStatus = Follow(row);
            item.m_PlayerSpaceButton = SpaceButton(B.Go("Space", row), mySpace, otherSpace);
            item.m_NewStatus = Labelled(row, "New", "new");
            view.m_ItemTemplate = template;
            return view.gameObject;
        }

        static GameObject RankView(Transform parent, RankType type, UIPage mySpace, UIPage otherSpace)
        {
            var view = B.Go(type + "View", parent, false).AddComponent<RankViewUI>();
            view.m_RankType = type;
            Viewport(view.transform, out view.m_Content);
            // Only the two grade rank types show Param1 as a grade with stars. Every other type
            // shows it as plain text.
            bool grade = type == RankType.GRADE_RANK || type == RankType.GRADE_LAST_RANK;
            // The other-player row is a template that is copied per entry. The self row is a
            // single object.
            view.m_OtherItemTemplate = RankRow(view.transform, "RankItem", grade, view.m_OtherItem, mySpace, otherSpace);
            view.m_SelfItemObject = RankRow(view.transform, "SelfRank", grade, view.m_SelfItem, mySpace, otherSpace);
            // GetChild(0) is the "Row" that RankRow makes first under the self item, so the label
            // lands beside the row's rank and name.
            view.m_SelfNotInRankParam1 = Labelled(view.m_SelfItemObject.transform.GetChild(0), "NotInRank", Localization.NotInRank);
            return view.gameObject;
        }

        static GameObject RankRow(Transform parent, string name, bool grade, RankViewUI.ItemParams p, UIPage mySpace, UIPage otherSpace)
        {
            var go = B.Go(name, parent, false);
            var row = B.Go("Row", go.transform).transform;
            p.m_Rank = B.Child<UIRankText>(row, "Rank");
            p.m_Icon = B.Child<RemoteTexture>(row, "Icon");
            p.m_Sex = B.Child<UIStateImage>(row, "Sex");
            p.m_Account = Label(row, "Name");
            p.m_PlayerSpaceButton = SpaceButton(B.Go("Space", row), mySpace, otherSpace);
            // Grade ranks get a GradeItem named Param1, and other ranks get a text label.
            p.m_Param1 = grade ? Grade(row, "Param1").gameObject : Label(row, "Param1").gameObject;
            p.m_Param2 = Label(row, "Param2").gameObject;
            return go;
        }

        static void Space(UIPage page, UIPage photos, UIPopup gradeInfo, UIPopup flowerRank, UIPopup flowerConfirm)
        {
            var ui = page.gameObject.AddComponent<MySpaceUI>();
            ui.m_Container = B.Go("Stats", page.transform);
            // The child is named after the field without its first two characters, so
            // "m_GradeRank" becomes "GradeRank". Renaming a field means changing this string too.
            foreach (var f in new[] { "m_GradeRank", "m_TrophyRank", "m_ScoreRank", "m_KillRank" })
                B.Set(ui, f, B.Child<UIRankText>(ui.m_Container.transform, f.Substring(2)));
            ui.m_FollowStatus = Follow(page.transform);
            ui.m_FlowerButton = Flower(page.transform, flowerConfirm);
            // State 0 is "not in game" and state 1 is "watch or join".
            ui.m_WatchAndJoin = States(page.transform, "WatchAndJoin", "not in game", "watch or join");
            ui.m_PlayerInfoUI = Info(page.transform);
            // Each space page keeps its own photo page, so the mine and other pages never share
            // one.
            ui.m_PhotoUI = photos;
            ui.m_GradeInfoUI = gradeInfo;
            ui.m_FlowerRankUI = flowerRank;
            B.Fill(ui);
        }

        static void Photos(UIPage page)
        {
            var ui = page.gameObject.AddComponent<MyPhotoUI>();
            var template = B.Go("PhotoItem", page.transform, false);
            ui.m_ItemParams = new MyPhotoUI.ItemParams
            {
                m_Template = B.Add<UISelectableButton>(template),
                m_Icon = B.Child<RemoteTexture>(template.transform, "Icon"),
                m_StateInReview = Labelled(template.transform, "InReview", "in review"),
                m_StateReviewRejected = Labelled(template.transform, "Rejected", "rejected"),
                m_StateActiveIcon = Labelled(template.transform, "IsIcon", "icon"),
            };
            ui.m_ItemContainer = B.Go("Items", page.transform).transform;
            ui.m_Empty = Labelled(page.transform, "Empty", "no photos");
            ui.m_NotEmpty = B.Go("Selected", page.transform);
            ui.m_Photo = B.Child<RemoteTexture>(ui.m_NotEmpty.transform, "Photo");
            ui.m_StateInReview = Labelled(ui.m_NotEmpty.transform, "InReview", "in review");
            ui.m_StateReviewRejected = Labelled(ui.m_NotEmpty.transform, "Rejected", "rejected");
            ui.m_StateReviewSetAsIcon = Labelled(ui.m_NotEmpty.transform, "SetAsIcon", "set as icon");
            ui.m_StateActiveIcon = Labelled(ui.m_NotEmpty.transform, "ActiveIcon", "icon");
            ui.m_NumText = Label(ui.m_NotEmpty.transform, "Num");
        }

        static void Account(UIPage page, UIPopup login)
        {
            var ui = page.gameObject.AddComponent<AccountManageUI>();
            ui.m_Become = Labelled(page.transform, "Become", "register");
            ui.m_Bind = B.Go("Bind", page.transform);
            ui.m_Phone = Field(ui.m_Bind.transform, "Phone");
            ui.m_PhoneAuthCode = Field(ui.m_Bind.transform, "Code");
            ui.m_Password = Field(ui.m_Bind.transform, "Password", true);
            // The code button carries the countdown text as its own child.
            ui.m_AuthCodeButton = B.Child<Button>(ui.m_Bind.transform, "CodeButton");
            ui.m_TimeLimit = Label(ui.m_AuthCodeButton.transform, "Text");
            ui.m_Bound = B.Go("Bound", page.transform);
            ui.m_Account = Label(ui.m_Bound.transform, "Account");
            ui.m_BoundPhoneText = Label(ui.m_Bound.transform, "Phone");
            ui.m_Age = Field(ui.m_Bound.transform, "Age");
            ui.m_ToggleMale = B.Child<Toggle>(ui.m_Bound.transform, "ToggleMale");
            ui.m_ToggleFemale = B.Child<Toggle>(ui.m_Bound.transform, "ToggleFemale");
            // A toggle group: one of the two is on; turning one on sends the change.
            ui.m_ToggleMale.onValueChanged.AddListener(on => { ui.m_ToggleFemale.isOn = !on; if (on) ui.OnChangeSexOrAge(); });
            ui.m_ToggleFemale.onValueChanged.AddListener(on => { ui.m_ToggleMale.isOn = !on; if (on) ui.OnChangeSexOrAge(); });
            ui.m_AccountDropdown = B.Child<Dropdown>(page.transform, "Accounts");
            // The dropdown shows its current choice through this label.
            ui.m_AccountDropdown.captionText = Label(ui.m_AccountDropdown.transform, "Label");
            ui.m_AccountDropdown.itemImage = B.Child<Image>(ui.m_AccountDropdown.transform, "ItemImage");
            // Any change of selection switches account. The chosen index is not passed, so
            // OnSwitchAccount reads the dropdown itself.
            ui.m_AccountDropdown.onValueChanged.AddListener(_ => ui.OnSwitchAccount());
            ui.m_AccountLogin = login;
            B.Fill(ui);
        }
    }
}
