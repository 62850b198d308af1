/*
 * Maps a slither's head onto the lobby UI rectangle, giving a world-space point on that canvas
 * that lines up with where the head appears on screen. The target is found on entry, then
 * converted once or every frame.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class GetSlitherPositionUIWorld : FsmStateAction
    {
        [RequiredField]
        public FsmGameObject slither;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmVector3 store;

        public bool everyFrame;

        private Slither target;

        private RectTransform rectTransform;

        /// <summary>
        /// Allocated once and refilled by GetWorldCorners on each call.
        /// </summary>
        private Vector3[] worldCorners = new Vector3[4];

        public override void Reset()
        {
            slither = null;
            store = null;
            everyFrame = true;
        }

        public override void OnEnter()
        {
            target = null;
            if (slither.Value != null)
            {
                target = slither.Value.GetComponent<Slither>();
            }
            if (UILobby.Current != null)
            {
                // rectTransform is set on entry, or on the first frame a lobby UI is there.
                rectTransform = UILobby.Current.GetComponent<RectTransform>();
            }
            DoGetPosition();
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoGetPosition();
        }

        private void DoGetPosition()
        {
            if (target != null && UILobby.Current != null)
            {
                if (rectTransform == null)
                    rectTransform = UILobby.Current.GetComponent<RectTransform>();
                Vector3 position = target.Body.m_Head.position;
                // Viewport coordinates run from 0 at the camera's bottom-left to 1 at its
                // top-right.
                position = Camera.main.WorldToViewportPoint(position);
                rectTransform.GetWorldCorners(worldCorners);
                // GetWorldCorners puts bottom-left at index 0 and top-right at index 2.
                // MathUtility.Lerp blends between these corners using the viewport point, so
                // viewport (0.5, 0.5) should map to the rectangle's middle.
                Vector3 value = MathUtility.Lerp(worldCorners[0], worldCorners[2], position);
                store.Value = value;
            }
        }
    }
}
