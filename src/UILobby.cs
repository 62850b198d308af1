/*
 * Drives lobby navigation between a home screen, pages and popups placed in containers. Showing a
 * page or popup first saves the visibility of every page, popup and the home, menu and back
 * widgets onto a stack. GoBack restores the previous screen through PopState, and GoHome clears
 * the stack. Page and popup arguments may be prefab assets, which GetRuntimeInstanceOf copies into
 * the containers once and then reuses. A shared dimmer is kept directly behind the current popup,
 * and visibility goes through UITweenElement when present.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(UITweenManager))]
public class UILobby : MonoBehaviour
{
    /// <summary>
    /// The lobby whose Awake ran most recently.
    /// </summary>
    public static UILobby Current;

    public RectTransform m_Home;
    public RectTransform m_Menu;
    public RectTransform m_ButtonBack;
    public RectTransform m_Dimmer;
    public Transform m_PageContainer;
    public Transform m_PopupContainer;

    public UITipsBox m_TipsBox;
    public UITipsDialog m_TipsDialog;
    public UIMessageBox m_MessageBox;

    /// <summary>
    /// Get inserts a new V() for a missing key, so PopState reads false or 0 for pages and popups
    /// created after the snapshot instead of throwing.
    /// </summary>
    private class DictionaryPro<K, V> : Dictionary<K, V> where V : new()
    {
        public V Get( K key )
        {
            if ( !ContainsKey( key ) )
            {
                this[ key ] = new V();
            }
				
            return this[ key ];
        }
    }

    /// <summary>
    /// One snapshot pushed by PushState: visibility per page and popup, popup sibling order, the
    /// current page and popup, and the home, menu and back widgets.
    /// </summary>
    private class State
    {
        public UIPage current_page;
        public UIPopup current_popup;

        public DictionaryPro<UIPage, bool> pages = new DictionaryPro<UIPage, bool>();
        public DictionaryPro<UIPopup, bool> popups = new DictionaryPro<UIPopup, bool>();
        public DictionaryPro<UIPopup, int> popups_idx = new DictionaryPro<UIPopup, int>();

        public bool home;
        public bool menu;
        public bool back;
    }

    private UIPage current_page;
    private UIPopup current_popup;

    private List<UIPage> all_pages = new List<UIPage>( );
    private List<UIPopup> all_popups = new List<UIPopup>( );

    private Stack<State> state_stack = new Stack<State>( );
    private UITweenManager m_UITweenManager;

    private RectTransform dimmer_inst;
    private UITweenElement m_DimmerUITweenElement;

    /// <summary>
    /// Maps each prefab asset to its runtime copy; ClearPrefabInstances destroys the copies and
    /// empties it.
    /// </summary>
    private Dictionary<MonoBehaviour, MonoBehaviour> all_inst = new Dictionary<MonoBehaviour, MonoBehaviour>();

    private bool hasInit;

    void Awake()
    {
        Current = this;
        Initialize(false);
    }

    /// <summary>
    /// A null component counts as inactive. With a UITweenElement its IsActive is used, since the
    /// object's own active flag may not match the element's state.
    /// </summary>
    bool GetActive( Component comp )
    {
        if( comp != null )
        {
            var et = comp.GetComponent<UITweenElement>();
            if ( et != null )
            {
                return et.IsActive;
            }
            else
            {
                return comp.gameObject.activeSelf;
            }
        }
        return false;
    }

    /// <summary>
    /// Elements with a UITweenElement are shown and hidden through it and the tween manager; others
    /// toggle their GameObject only when the state differs.
    /// </summary>
    void SetActive( Component comp, bool state )
    {
        if( comp != null )
        {
            var et = comp.GetComponent<UITweenElement>();
            if( state )
            {
                if( et != null )
                {
                    et.ActiveUI( m_UITweenManager );
                }
                else
                {
                    if( !comp.gameObject.activeSelf )
                    {
                        comp.gameObject.SetActive( true );
                    }
                }
            }
            else
            {
                if( et != null )
                {
                    et.DeActiveUI( m_UITweenManager );
                }
                else
                {
                    if( comp.gameObject.activeSelf )
                    {
                        comp.gameObject.SetActive( false );
                    }
                }
            }
        }
    }

    void PushState()
    {
        var state = new State();

        for( int i = 0; i < all_pages.Count; i++ )
        {
            state.pages[ all_pages[ i ] ] = GetActive( all_pages[ i ] );
        }

        for( int i = 0; i < all_popups.Count; i++ )
        {
            state.popups[ all_popups[ i ] ] = GetActive( all_popups[ i ] );
            state.popups_idx[ all_popups[ i ] ] = all_popups[ i ].transform.GetSiblingIndex();
        }

        state.current_page = current_page;
        state.current_popup = current_popup;

        state.home = GetActive( m_Home );
        state.menu = GetActive( m_Menu );
        state.back = GetActive( m_ButtonBack );

        state_stack.Push( state );
    }

    /// <summary>
    /// Restores the last snapshot. If the stack ends up empty, including when it already was,
    /// GoHome runs, so going back from the first page shown lands on home.
    /// </summary>
    void PopState()
    {
        if( state_stack.Count > 0 )
        {
            current_page = null;
            current_popup = null;

            var state = state_stack.Pop();

            for( int i = 0; i < all_pages.Count; i++ )
            {
                SetActive( all_pages[ i ], state.pages.Get( all_pages[ i ] ) );
                if( all_pages[ i ] == state.current_page )
                {
                    current_page = all_pages[ i ];
                }
            }

            for( int i = 0; i < all_popups.Count; i++ )
            {
                SetActive( all_popups[ i ], state.popups.Get( all_popups[ i ] ) );

                // Restoring the sibling order puts popups back in the draw order they had when the
                // snapshot was taken.
                all_popups[ i ].transform.SetSiblingIndex( state.popups_idx.Get( all_popups[ i ] ) );
                if( all_popups[ i ] == state.current_popup )
                {
                    current_popup = all_popups[ i ];
                }
            }

            SetActive( m_Home, state.home );
            SetActive( m_Menu, state.menu );
            SetActive( m_ButtonBack, state.back );
        }
        if( state_stack.Count == 0 )
        {
            GoHome();
        }

        UpdateDimmer();
    }

    public void Initialize( bool reinit = false )
    {
        m_UITweenManager = GetComponent<UITweenManager>();
        // PushDisableTweening and PopDisableTweening bracket all of Initialize and must stay
        // paired.
        m_UITweenManager.PushDisableTweening(true);

        if( !hasInit || reinit )
        {
            // The copies of prefabs go first, so the lists hold only what stays.
            ClearPrefabInstances();

            // Inactive children are included, so hidden pages and popups are found too.
            GetComponentsInChildren( true, all_pages );
            GetComponentsInChildren( true, all_popups );

            if( Application.isPlaying )
            {
                InitializeDimmer();
            }

            InitializeUILobbyElements( transform );
			hasInit = true;
        }

        // Starts on the home screen unless navigation state exists, for example on a reinit while
        // a popup is open.
        if( state_stack.Count == 0 && current_popup == null )
        {
            GoHome();
        }

        m_UITweenManager.PopDisableTweening();
    }

    /// <summary>
    /// A dimmer that is already a child of the popup container is used directly; otherwise a copy
    /// is placed there so it can be reordered among the popups.
    /// </summary>
    void InitializeDimmer()
    {
        if( m_Dimmer != null )
        {
            if ( m_Dimmer.transform.parent == m_PopupContainer )
            {
                dimmer_inst = m_Dimmer;
            }
            else
            {
                // A copy made by an earlier Initialize goes before the new one is made.
                if( dimmer_inst != null )
                {
                    DestroyImmediate( dimmer_inst.gameObject );
                }
                dimmer_inst = (RectTransform)Instantiate( m_Dimmer );
                dimmer_inst.transform.SetParent( m_PopupContainer, false );
            }
            m_DimmerUITweenElement = dimmer_inst.GetComponent<UITweenElement>();
        }
    }

    //从普通页面直接切换到弹窗时，Dimmer的效果自动显示
    //而从一个弹窗切换到另一个弹窗时，Dimmer的效果不显示
    void UpdateDimmer()
    {
        if( dimmer_inst != null )
        {
            if( current_popup != null )
            {
                //从页面切换到弹窗时，设置Dimmer的效果和当前弹窗相同
                if( m_DimmerUITweenElement != null && !dimmer_inst.gameObject.activeSelf )
                {
                    var popUIElement = current_popup.GetComponent<UITweenElement>();
                    if( popUIElement != null )
                    {
                        m_DimmerUITweenElement.m_DelayAnchor = popUIElement.m_DelayAnchor;
                        m_DimmerUITweenElement.m_DelayTime = popUIElement.m_DelayTime;
                    }
                    else
                    {
                        m_DimmerUITweenElement.m_DelayAnchor = UITweenElement.TimeAnchor.Now;
                        m_DimmerUITweenElement.m_DelayTime = 0;
                    }
                }

                SetDimmerButtonInteractable( true );
                SetActive( dimmer_inst, true );
                // Example: a popup at sibling index 3 puts the dimmer at 2, and a popup at 0 puts
                // the dimmer at 0.
                dimmer_inst.transform.SetSiblingIndex( Mathf.Max( current_popup.transform.GetSiblingIndex() - 1, 0 ) );
            }
            else
            {
                SetActive( dimmer_inst, false );
            }
        }
    }

    void SetDimmerButtonInteractable( bool state )
    {
        if( dimmer_inst != null )
        {
            var button = dimmer_inst.GetComponent<Button>();
            if( button != null )
            {
                button.interactable = state;
            }
        }
    }

    /// <summary>
    /// Hides or shows every page and popup without touching the home, menu or back widgets.
    /// </summary>
    void SetAllPagesAndPopups( bool state )
    {
        for( int i = 0; i < all_pages.Count; i++ )
        {
            SetActive( all_pages[ i ], state );
        }

        for( int i = 0; i < all_popups.Count; i++ )
        {
            SetActive( all_popups[ i ], state );
        }
    }

    /// <summary>
    /// The prefab is deactivated before copying, so the copy starts inactive and its Awake waits
    /// until it is shown. The prefab's own active state is then put back.
    /// </summary>
    void InitializePrefab<T>(T prefab, List<T> all_insts, Transform container) where T : MonoBehaviour
    {
        var actived = prefab.gameObject.activeSelf;
        prefab.gameObject.SetActive(false);
        var inst = (T)GameObject.Instantiate(prefab);
        inst.transform.SetParent(container, false);
        InitializeUILobbyElements(inst.transform);

        all_inst[prefab] = inst;
        all_insts.Add(inst);

        prefab.gameObject.SetActive(actived);
    }

    void ClearPrefabInstances()
    {
        foreach( var inst in all_inst )
        {
            if( inst.Value != null )
                DestroyImmediate( inst.Value.gameObject );
        }
        all_inst.Clear();
    }

    /// <summary>
    /// Scene objects are returned as they are; a prefab asset is copied into the container on first
    /// use, and its cached copy is returned after that.
    /// </summary>
    T GetRuntimeInstanceOf<T>(T obj, List<T> all_insts, Transform container) where T : MonoBehaviour
    {
        if( obj == null )
        {
            return null;
        }
        else if( obj.gameObject.scene.name == null ) // not a scene instance
        {
            if( !all_inst.ContainsKey( obj ) )
            {
                InitializePrefab( obj, all_insts, container );
            }
            return all_inst[ obj ] as T;
        }
        else
        {
            return obj;
        }
    }

    /// <summary>
    /// A scratch list reused by every call and shared by all UILobby instances.
    /// </summary>
    static List<UILobbyElement> all_elements = new List<UILobbyElement>();

    void InitializeUILobbyElements( Transform root )
    {
        root.GetComponentsInChildren( true, all_elements );

        for( int i = 0; i < all_elements.Count; i++ )
        {
            all_elements[ i ].lobby = this;
        }
    }

    void NotifyEnterOrExitUI<T>(T obj, bool enter) where T : UILobbyElement
    {
        if( obj != null )
        {
            if( enter )
            {
                obj.EnterUI();
            }
            else
            {
                obj.ExitUI();
            }
        }
    }

    /// <summary>
    /// Ignored when this page is already shown with no popup over it, and a null page goes home
    /// instead. Otherwise every page and popup is hidden and only the target is shown; the previous
    /// page gets no ExitUI here.
    /// </summary>
    public void GoToPage( UIPage page )
    {
        page = GetRuntimeInstanceOf( page, all_pages, m_PageContainer );
        
        if( current_page == page && current_popup == null )
        {
            return;
        }

        if( page == null )
        {
            GoHome();
            return;
        }

        PushState();

        SetActive( m_Home, false );
        SetActive( m_Menu, false );
        SetActive( m_ButtonBack, true );

        SetAllPagesAndPopups( false );
        SetActive( page, true );

        current_page = page;
        current_popup = null;

        NotifyEnterOrExitUI( page, true );
        UpdateDimmer();
    }

    /// <summary>
    /// The current page stays visible beneath the popup. A previous popup also stays shown and gets
    /// no ExitUI, while the new one becomes the last sibling so it draws on top.
    /// </summary>
    public void Popup( UIPopup popup )
    {
        popup = GetRuntimeInstanceOf( popup, all_popups, m_PopupContainer );

        if( current_popup == popup || popup == null )
        {
            return;
        }

        PushState();

        SetActive( popup, true ); 
        SiblingOrder.SetAsLastSibling( popup.transform );

        current_popup = popup;

        NotifyEnterOrExitUI( popup, true );
        UpdateDimmer();
    }

    /// <summary>
    /// Only the top screen gets ExitUI: the popup if one is open, otherwise the page.
    /// </summary>
    public void GoBack()
    {
        if( current_popup != null )
        {
            NotifyEnterOrExitUI( current_popup, false );
        }
        else
        {
            NotifyEnterOrExitUI( current_page, false );
        }

        PopState();
    }

    /// <summary>
    /// Clears the whole history, so a later GoBack finds an empty stack and simply returns home.
    /// </summary>
    public void GoHome()
    {
        NotifyEnterOrExitUI( current_page, false );
        NotifyEnterOrExitUI( current_popup, false );

        SetAllPagesAndPopups( false );

        current_page = null;
        current_popup = null;

        SetActive( m_Home, true );
        SetActive( m_Menu, true );
        SetActive( m_ButtonBack, false );

        state_stack.Clear( );

        UpdateDimmer();
    }

    public void ShowTips( string message, float duration = 1.0f )
    {
        if( m_TipsBox != null && !string.IsNullOrEmpty( message ) )
        {
            m_TipsBox.Show( message, duration );
        }
    }

    /// <summary>
    /// CancelInvoke restarts the hide timer on every call. A duration of zero or less keeps the
    /// dialog open until HideTipDialog is called.
    /// </summary>
    public void ShowTipDialog(string message, Vector2 size, float duration, RectTransform parent, bool useMask)
    {
        if( m_TipsDialog != null && !string.IsNullOrEmpty( message ) )
        {
            m_TipsDialog.Show( message, size, parent, useMask );

            CancelInvoke("HideTipDialog");
            if (duration > 0)
            {
                Invoke("HideTipDialog", duration);
            }
        }
    }

    public void HideTipDialog()
    {
        if (m_TipsDialog != null)
        {
            CancelInvoke("HideTipDialog");
            m_TipsDialog.Hide();
        }
    }

    /// <summary>
    /// Without a message box, onConfirm runs at once, or onCancel if there is no onConfirm. With a
    /// box but an empty message, nothing is shown and no callback runs.
    /// </summary>
    public void ShowMessageBoxYesNo( string message, string yes, string no, string title, Delegates.VoidCallback onConfirm, Delegates.VoidCallback onCancel = null)
    {
        if( m_MessageBox != null && !string.IsNullOrEmpty( message ) )
        {
            UIMessageBox.MessageBoxInfo info = new UIMessageBox.MessageBoxInfo();
            info.ShowMode = UIMessageBox.Mode.ShowYesNo;
            info.Message = message;
            info.Title = title;
            info.Yes = yes;
            info.No = no;
            info.OnConfirm = onConfirm;
            info.OnCancel = onCancel;

            m_MessageBox.Show(info);
        }
        else if( m_MessageBox == null )
        {
            if (onConfirm != null)
            {
                onConfirm();
            }
            else if (onCancel != null)
            {
                onCancel();
            }
        }
    }

    /// <summary>
    /// OnCancel is set to onConfirm, so dismissing the box counts as confirming.
    /// </summary>
    public void ShowMessageBoxOK( string message, string ok, string title, Delegates.VoidCallback onConfirm = null)
    {
        if( m_MessageBox != null && !string.IsNullOrEmpty( message ) )
        {
            UIMessageBox.MessageBoxInfo info = new UIMessageBox.MessageBoxInfo();
            info.ShowMode = UIMessageBox.Mode.ShowOK;
            info.Message = message;
            info.Title = title;
            info.OK = ok;
            info.OnConfirm = onConfirm;
            info.OnCancel = onConfirm;

            m_MessageBox.Show(info);
        }
        else if( m_MessageBox == null )
        {
            if(onConfirm != null )
            {
                onConfirm();
            }
        }
    }

    /// <summary>
    /// The button stays disabled until UpdateDimmer enables it again. A message box is cancelled
    /// through its own OnCancel; any other popup is closed with GoBack.
    /// </summary>
    public void OnDimmerClicked()
    {
        SetDimmerButtonInteractable( false );
        var temp = CurrentPopup();
        if( dimmer_inst != null && temp != null )
        {
            var mb = temp.GetComponent<UIMessageBox>();
            if( mb != null )
            {
                mb.OnCancel();
            }
            else
            {
                GoBack();
            }
        }
    }

    /// <summary>
    /// A prefab asset must already have a copy, because the dictionary indexer throws for a missing
    /// key.
    /// </summary>
    public bool IsCurrentPage( UIPage page )
    {
        if( page.gameObject.scene.name == null )
        {
            return all_inst[ page ] == current_page;
        }
        else
        {
            return page == current_page;
        }
    }

    public bool IsCurrentPopup( UIPopup popup )
    {
        if( popup.gameObject.scene.name == null )
        {
            return all_inst[ popup ] == current_popup;
        }
        else
        {
            return popup == current_popup;
        }
    }

    /// <summary>
    /// Returns the live list, so changes made by the caller affect the lobby.
    /// </summary>
    public List<UIPage> GetPages()
    {
        return all_pages;
    }

    public List<UIPopup> GetPopups()
    {
        return all_popups;
    }

    public UIPage CurrentPage()
    {
        return current_page;
    }

    public UIPopup CurrentPopup()
    {
        return current_popup;
    }

    public UITweenManager m_NotifyUITweenManager
    {
        get
        {
            return m_UITweenManager;
        }
    }
}
