/*
 * Shows a photo gallery for the local player or, once UseOtherPhotoList is called, for another
 * player, with a large preview and review-state markers for the selected photo. Database change
 * events and UseOtherPhotoList only set a dirty flag. Update then rebuilds all thumbnails at most
 * once per frame and reselects the remembered index through OnItemClicked. Picked images are
 * cropped, scaled to a full and a preview size, and uploaded. Setting a photo as the icon and
 * deleting it both act on the selected index in the local photo list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MyPhotoUI : MonoBehaviour
{
    /// <summary>
    /// Settings applied to the template just before each Instantiate, so each copy taken at that
    /// moment carries that photo's icon URL and marker states.
    /// </summary>
    [Serializable]
    public struct ItemParams
    {
        public UISelectableButton m_Template;
        public RemoteTexture m_Icon;
        public GameObject m_StateInReview;
        public GameObject m_StateReviewRejected;
        public GameObject m_StateActiveIcon;
    }

    public ItemParams m_ItemParams;
    public Transform m_ItemContainer;
    public GameObject m_Empty;
    public GameObject m_NotEmpty;
    public RemoteTexture m_Photo;
    public GameObject m_StateInReview;
    public GameObject m_StateReviewRejected;
    public GameObject m_StateReviewSetAsIcon;
    public GameObject m_StateActiveIcon;
    public Text m_NumText;

    /// <summary>
    /// Index of the shown photo; it is kept across rebuilds and clamped to the new item count.
    /// </summary>
    private int m_SelectedIdx;
    private List<UISelectableButton> m_Items = new List<UISelectableButton>();
    private bool m_Dirty;
    private GameMessages.PlayerPublicInfo m_OtherPlayerInfo;
    /// <summary>
    /// When this is null, the local player's photo list from LocalPlayerDatabase is shown.
    /// </summary>
    private GameMessages.HttpResponsePhotoList m_OtherPhotoList;
    /// <summary>
    /// Static and built lazily, so one tip callback is shared by every call and every instance.
    /// </summary>
    private static Delegates.VoidCallback SetPhotoAsIconCB;

    void Awake()
    {
        // The template stays hidden and is only cloned; each clone is activated on its own in
        // UpdateContent.
        m_ItemParams.m_Template.gameObject.SetActive(false);
        m_NotEmpty.SetActive(false);
        m_Empty.SetActive(true);
    }

    void OnEnable()
    {
        // Both picker sources feed the same handler, so a picked image follows one upload path
        // whichever one reports it.
        AndroidImagePicker.OnImageLoad += OnImageLoad;
        PickerEventListener.onImageLoad += OnImageLoad;
        PickerEventListener.onError += OnError;
        LocalPlayerDatabase.OnPlayerInfoChanged += MarkDirty;
        LocalPlayerDatabase.OnPhotoListChanged += MarkDirty;

        // The handlers are attached before this call, so if the refresh raises OnPhotoListChanged,
        // MarkDirty already receives it.
        LocalPlayerDatabase.RefreshPhotoList(null);
    }

    void OnDisable()
    {
        // This mirrors every subscription in OnEnable, so the static events drop their reference
        // to this component while it is inactive.
        AndroidImagePicker.OnImageLoad -= OnImageLoad;
        PickerEventListener.onImageLoad -= OnImageLoad;
        PickerEventListener.onError -= OnError;
        LocalPlayerDatabase.OnPlayerInfoChanged -= MarkDirty;
        LocalPlayerDatabase.OnPhotoListChanged -= MarkDirty;
    }

    void Update()
    {
        // Several events in one frame cost a single rebuild.
        if (m_Dirty)
        {
            UpdateContent();
            m_Dirty = false;
        }
    }

    void MarkDirty()
    {
        m_Dirty = true;
    }

    void UpdateContent()
    {
        // Every existing thumbnail is destroyed before the list is rebuilt from scratch.
        for (int i = 0; i < m_Items.Count; ++i)
        {
            Destroy(m_Items[i].gameObject);
        }
        m_Items.Clear();

        // iconURL, reviewState and fullURL are read with the same index, so they are parallel
        // arrays of equal length.
        GameMessages.HttpResponsePhotoList photoList = m_OtherPhotoList ?? LocalPlayerDatabase.PhotoList;
        string iconUrl = m_OtherPlayerInfo != null ? m_OtherPlayerInfo.iconURL : LocalPlayerDatabase.PlayerInfo.publicInfo.iconURL;
        for (int i = 0; i < photoList.iconURL.Length; ++i)
        {
            var thumbUrl = photoList.iconURL[i];
            var state = photoList.reviewState[i];
            m_ItemParams.m_Icon.m_URL = thumbUrl;
            if (m_ItemParams.m_StateInReview != null)
            {
                // In the gallery, review state 0 shows the in-review marker and state 1 shows the
                // rejected marker.
                m_ItemParams.m_StateInReview.SetActive(state == 0);
            }
            if (m_ItemParams.m_StateReviewRejected != null)
            {
                m_ItemParams.m_StateReviewRejected.SetActive(state == 1);
            }
            if (m_ItemParams.m_StateActiveIcon != null)
            {
                m_ItemParams.m_StateActiveIcon.SetActive(thumbUrl == iconUrl);
            }
            var item = Instantiate(m_ItemParams.m_Template);
            // A per-iteration copy is captured because the loop variable i is shared by all
            // lambdas and would read as the final count when clicked.
            int idx = i;
            item.transform.SetParent(m_ItemContainer, false);
            item.gameObject.SetActive(true);
            item.onButtonClicked.AddListener(() => {
                OnItemClicked(idx);
            });
            m_Items.Add(item);
        }

        if (m_Items.Count > 0)
        {
            // Example: with 3 items and a remembered index of 5, the selection becomes 2; with no
            // items the index is left unchanged.
            m_SelectedIdx = Mathf.Clamp(m_SelectedIdx, 0, m_Items.Count - 1);
        }
        // This also runs when there are no items, so the out-of-range branch switches the page to
        // its empty view.
        OnItemClicked(m_SelectedIdx);
    }

    void OnItemClicked(int idx)
    {
        for (int i = 0; i < m_Items.Count; ++i)
        {
            m_Items[i].Select(i == idx);
        }
        GameMessages.HttpResponsePhotoList photoList = m_OtherPhotoList ?? LocalPlayerDatabase.PhotoList;
        string iconUrl = m_OtherPlayerInfo != null ? m_OtherPlayerInfo.iconURL : LocalPlayerDatabase.PlayerInfo.publicInfo.iconURL;
        // Any index at or past the item count shows the empty view instead of a photo.
        if (idx < m_Items.Count)
        {
            var state = photoList.reviewState[idx];
            var url = photoList.iconURL[idx];
            if (m_StateInReview != null)
            {
                m_StateInReview.SetActive(state == 0);
            }
            if (m_StateReviewRejected != null)
            {
                m_StateReviewRejected.SetActive(state == 1);
            }
            if (m_StateReviewSetAsIcon != null)
            {
                // The set-as-icon option shows only for state 2 when the photo is not already the
                // icon.
                m_StateReviewSetAsIcon.SetActive(state == 2 && url != iconUrl);
            }
            if (m_StateActiveIcon != null)
            {
                m_StateActiveIcon.SetActive(url == iconUrl);
            }
            m_NumText.text = string.Format(Localization.PhotoNumFormat, idx + 1, m_Items.Count);
            m_Photo.gameObject.SetActive(true);
            // The thumbnail's already loaded texture is passed with the full-size URL, presumably
            // to be shown while the full image arrives.
            m_Photo.SetTexture(photoList.fullURL[idx], m_Items[idx].GetComponentInChildren<RemoteTexture>().GetTexture());
            m_NotEmpty.SetActive(true);
            m_Empty.SetActive(false);
        }
        else
        {
            m_NotEmpty.SetActive(false);
            m_Empty.SetActive(true);
        }

        m_SelectedIdx = idx;
    }

    void OnImageLoad(string imagePath, Texture2D tex)
    {
        // Adjust size
        var croppedTex = TextureUtility.CropTexture(tex, 1);
        // The full texture is scaled from the cropped image, and the preview is scaled down again
        // from that full texture.
        var fullTex = TextureUtility.RescaleAndKeepAspect(croppedTex, GameSettings.Inst.m_PhotoMaxResolution);
        var previewTex = TextureUtility.RescaleAndKeepAspect(fullTex, GameSettings.Inst.m_PhotoPreviewResolution);
        // Only a success callback is given; the failure callback is null.
        LocalPlayerDatabase.UploadPhoto(previewTex, fullTex, () => {
            UILobby.Current.ShowTips(Localization.TipsPhotoUploaded, 1);
        }, null);
    }

    void OnError(string error)
    {
        Debug.LogWarning("ImagePicker:" + error);
    }

    public void OnSetAsPlayerIcon()
    {
        // The photo id is read from the local database list at the current selection.
        var photoId = LocalPlayerDatabase.PhotoList.id[m_SelectedIdx];
        if (SetPhotoAsIconCB == null)
        {
            SetPhotoAsIconCB = () =>
            {
                UILobby.Current.ShowTips(Localization.TipsIconChanged, 1f);
            };
        }
        LocalPlayerDatabase.ChangeIcon(photoId, SetPhotoAsIconCB, null);
    }

    public void OnDeleteClicked()
    {
        // When the selected photo is the current icon, a different confirmation text is used.
        string content = (LocalPlayerDatabase.PhotoList.iconURL[m_SelectedIdx] == LocalPlayerDatabase.PlayerInfo.publicInfo.iconURL) ? Localization.MsgBoxDeletePhotoAsIcon : Localization.MsgBoxDeletePhoto;
        UILobby.Current.ShowMessageBoxYesNo(content, Localization.MsgBoxDelete, Localization.MsgBoxCancel, Localization.MsgBoxTitle, () => {
            // The id is read only when Delete is confirmed, so it uses the selection at that
            // moment.
            LocalPlayerDatabase.DeletePhoto(LocalPlayerDatabase.PhotoList.id[m_SelectedIdx], () => {
                UILobby.Current.ShowTips(Localization.TipsPhotoDeleted, 1f);
            }, null);
        });
    }

    public void UseOtherPhotoList(GameMessages.PlayerPublicInfo playerInfo, GameMessages.HttpResponsePhotoList photoList)
    {
        m_OtherPlayerInfo = playerInfo;
        m_OtherPhotoList = photoList;
        // The rebuild waits for the next Update rather than running here.
        MarkDirty();
    }

    public void OnAddPhotoClicked()
    {
        AndroidImagePicker.BrowseImage();
    }
}
