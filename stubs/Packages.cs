// Stand-in for Post Processing v2 (UnityEngine.Rendering.PostProcessing), Cinemachine and the Visual
// Scripting extension Component.AddComponent<T>().
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing {
    public class FloatParameter { public float value; }
    public class PostProcessEffectSettings { }
    public class ColorGrading : PostProcessEffectSettings { public FloatParameter saturation = new FloatParameter(); }

    public class PostProcessProfile {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        public T GetSetting<T>() where T : PostProcessEffectSettings => settings.OfType<T>().FirstOrDefault();
    }

    public class PostProcessVolume : Behaviour {
        public PostProcessProfile profile = new PostProcessProfile();
    }

    public class PostProcessLayer : Behaviour {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }
        public Transform volumeTrigger;
        public LayerMask volumeLayer;
        public Antialiasing antialiasingMode;
    }
}

namespace Cinemachine {
    /// <summary>
    /// Empty here, so it feeds no input to Cinemachine cameras, unlike Cinemachine's provider,
    /// which reads axis values from input actions.
    /// </summary>
    public class CinemachineInputProvider : Behaviour { }
}

namespace Unity.VisualScripting {
    public static class ComponentHolderProtocol {
        public static T AddComponent<T>(this Component component) where T : Component => component.gameObject.AddComponent<T>();
    }
}
