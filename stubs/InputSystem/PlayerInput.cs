// Stand-in for UnityEngine.InputSystem.PlayerInput with the "Send Messages" behaviour: when an action of an
// enabled map is performed (buttons: on press; value actions: on every change, including back to zero), it sends
// "On<ActionName>" with an InputValue to its own GameObject. Switches its control scheme automatically when
// input arrives from the other scheme's device (see InputTest.UseScheme).
namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        /// <summary>The input-actions asset, e.g. {"$res": "Input/GameInput"} in a prefab.</summary>
        public InputActionAsset actions;

        private string _scheme;

        /// <summary>"Keyboard&amp;Mouse" or "Gamepad"; starts as the asset's first scheme.</summary>
        public string currentControlScheme
        {
            get
            {
                if (_scheme != null) return _scheme;
                var schemes = actions != null ? actions.controlSchemes : null;
                return schemes != null && schemes.Count > 0 ? schemes[0] : null;
            }
        }

        public void SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            _scheme = controlScheme;
        }

        private void OnEnable()
        {
            if (actions != null) actions.Link();
            InputRuntime.AddPlayerInput(this);
        }

        private void OnDisable()
        {
            InputRuntime.RemovePlayerInput(this);
        }
    }
}
