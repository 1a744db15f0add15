// Stand-in for the Input System (UnityEngine.InputSystem): actions read from an .inputactions JSON file;
// pressed and released edges last one frame.
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.InputSystem {
    public class InputAction {
        bool pressed;
        int pressedFrame = -1, releasedFrame = -1;
        Vector2 value;

        public bool IsPressed() => pressed;
        public bool WasPressedThisFrame() => pressedFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => releasedFrame == Time.frameCount;
        public T ReadValue<T>() where T : struct => (T)(object)value;

        // What the device does: the edges belong to the next frame.
        public void Press() { if (!pressed) { pressed = true; pressedFrame = Time.frameCount + 1; } }
        public void Release() { if (pressed) { pressed = false; releasedFrame = Time.frameCount + 1; } }
        public void SetValue(Vector2 v) => value = v;
    }

    public class InputActionAsset {
        readonly Dictionary<string, InputAction> actions = new Dictionary<string, InputAction>();

        public InputAction this[string actionNameOrId] =>
            actions.TryGetValue(actionNameOrId, out var a) ? a : throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}'");

        public static InputActionAsset FromJson(string json) {
            var asset = new InputActionAsset();
            using var doc = JsonDocument.Parse(json);
            foreach (var map in doc.RootElement.GetProperty("maps").EnumerateArray())
                foreach (var a in map.GetProperty("actions").EnumerateArray()) {
                    // Only action names are kept, looked up bare; bindings and control types are
                    // ignored, so values change only through SetValue, Press and Release.
                    asset.actions[a.GetProperty("name").GetString()] = new InputAction();
                }
            return asset;
        }
    }

    public class PlayerInput : Behaviour {
        public InputActionAsset actions { get; set; }
    }
}
