/*
 * Looks up a GameObject by tag, first with Unity's scene-wide tag search. If that finds nothing,
 * it walks depth-first under the current lobby UI. The first hit goes to store and the state
 * finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class FindWithTagInUI : FsmStateAction
    {
        [UIHint(UIHint.Tag)]
        public FsmString withTag;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmGameObject store;

        public override void Reset()
        {
            withTag = null;
            store = null;
        }

        public override void OnEnter()
        {
            // For Untagged no search runs, and store keeps whatever it held.
            if (withTag.Value != "Untagged")
            {
                store.Value = GameObject.FindGameObjectWithTag(withTag.Value);
                if (store.Value == null && UILobby.Current != null)
                {
                    Transform transform = RecursiveFindWithTag(UILobby.Current.transform, withTag.Value);
                    if (transform != null)
                    {
                        store.Value = transform.gameObject;
                    }
                }
            }
            Finish();
        }

        /// <summary>
        /// Pre-order depth-first search: a node is tested before its children, children go in
        /// sibling order, and the first match wins. GetChild also returns inactive children, so
        /// this reaches objects that FindGameObjectWithTag, which returns only active ones, cannot.
        /// </summary>
        private Transform RecursiveFindWithTag(Transform t, string tag)
        {
            if (t.tag.Equals(tag))
            {
                return t;
            }
            int childCount = t.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Transform child = t.GetChild(i);
                Transform transform = RecursiveFindWithTag(child, tag);
                if (transform != null)
                {
                    return transform;
                }
            }
            return null;
        }
    }
}
