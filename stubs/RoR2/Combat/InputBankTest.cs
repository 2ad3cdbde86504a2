// Stand-in for RoR2's InputBankTest: the aim, move vector and buttons the host pushes each frame.
using UnityEngine;

namespace RoR2
{
    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;

            public bool justPressed => down && !wasDown;

            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public ButtonState jump;
        public ButtonState skill1;
        public ButtonState skill2;
        public ButtonState skill3;
        public ButtonState skill4;
        public ButtonState sprint;

        private Vector3 _aimDirection = Vector3.forward;

        // The body's core position (the object's position when it has no body).
        public Vector3 aimOrigin
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                return body ? body.corePosition : transform.position;
            }
        }

        public Vector3 aimDirection
        {
            get => _aimDirection;
            set => _aimDirection = value.sqrMagnitude > 1e-8f ? value.normalized : Vector3.forward;
        }

        public Vector3 moveVector { get; set; }

        // End of frame: this frame's presses are no longer fresh.
        private void LateUpdate()
        {
            jump.wasDown = jump.down;
            skill1.wasDown = skill1.down;
            skill2.wasDown = skill2.down;
            skill3.wasDown = skill3.down;
            skill4.wasDown = skill4.down;
            sprint.wasDown = sprint.down;
        }
    }
}
