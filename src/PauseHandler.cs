/*
 * Pauses and resumes the game through a menu canvas taken from the spawned player, with the state
 * kept in a static flag exposed as Paused. A full pause eases Time.timeScale to 0 and colour
 * saturation to -100 over one unscaled second. A soft pause only toggles the flag and the menu.
 * Non-soft requests within one second of the last accepted action are ignored. Tweens use unscaled
 * time, so they still run while time is stopped.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PauseHandler : MonoBehaviour {
    public event Action PauseStatusChanged;

    /// <summary>
    /// Static, so it can be read as Paused without an instance.
    /// </summary>
    private static bool paused;
    [SerializeField] private Canvas canvas;
    /// <summary>
    /// Unscaled time of the last accepted pause or resume; soft calls update it too.
    /// </summary>
    private float lastAction = 0;
    public static bool Paused => paused;
    public static PauseHandler Instance;
    [SerializeField] private PostProcessVolume volume;

    private ColorGrading color;

    public void PlayerSpawned(Player player) {
        canvas = player.InteractableMenu;
    }


    private void Awake() {
        Instance = this;
        Player.PlayerSpawned += PlayerSpawned;
        if (volume) color = volume.profile.GetSetting<ColorGrading>();
    }

    private void OnDestroy() {
        // The event is static and outlives this handler, which a respawn loads anew.
        Player.PlayerSpawned -= PlayerSpawned;
    }

    public float LastAction => lastAction;

    public bool Pause(bool soft = false) {
        if (!canvas || !Player.Instance) return false;
        if (paused) return false;
        // Pausing at 10.0 rejects a non-soft call at 10.8 and accepts one at 11.1.
        if (!soft && Time.unscaledTime <= lastAction + 1) return false;
        lastAction = Time.unscaledTime;
        // Set before the event, so its listeners read the new status.
        paused = true;
        PauseStatusChanged?.Invoke();
        Player.Instance.Paused();
        canvas.enabled = true;
        // A shrink still running from the last resume must not close the menu once it ends.
        canvas.transform.DOKill();
        // The menu grows to a scale of 0.01 over half a second.
        canvas.transform.DOScale(Vector3.one * 0.01f, 0.5f).SetUpdate(true);

        if (!soft) {
            DOTween.To(y => Time.timeScale = y, Time.timeScale, 0, 1).SetUpdate(true);
            if (color != null) DOTween.To(x => color.saturation.value = x, color.saturation.value, -100, 1).SetUpdate(true);
        }
        return true;
    }

    public bool Resume(bool soft = false) {
        if (!canvas || !Player.Instance) return false;
        if (!paused) return false;
        if (!soft && Time.unscaledTime <= lastAction + 1) return false;
        lastAction = Time.unscaledTime;
        paused = false;

        PauseStatusChanged?.Invoke();
        // The canvas is disabled and the menu reset only when the shrink finishes; a Pause before
        // then kills this tween.
        canvas.transform.DOScale(Vector3.zero, 0.5f).OnComplete(() => {
            InteractableMenu.Instance.Reset();
            canvas.enabled = false;
        }).SetUpdate(true);


        if (!soft) {
            // Only a full resume hides and locks the cursor again.
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            DOTween.To(y => Time.timeScale = y, Time.timeScale, 1, 1).SetUpdate(true);
            if (color != null) DOTween.To(x => color.saturation.value = x, color.saturation.value, 0, 1).SetUpdate(true);
        }

        return true;
    }
}
