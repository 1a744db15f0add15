/*
 * Runs the local player: each frame it reads named input actions, turns the head and body, moves
 * the transform, checks for ground, bobs the camera and handles pause, pickup, drop and debug
 * keys. The thirdPersonTest flag is the shared mode switch. UpdateCameraMode applies it to the
 * cameras and cursor, and PlayerUI reads it to move its canvases. Awake must run before Start
 * because Start calls into PlayerUI.Instance and PauseHandler.Instance, and those objects reach
 * back through the static Instance set in Awake. Death and damage overrides layer camera shake,
 * time-scale tweens, desaturation and ragdoll-like physics on top of Entity.
 */
using System;
using Cinemachine;
using DG.Tweening;
using Unity.Netcode;
using Unity.Netcode.Components;
using Unity.VisualScripting;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class Player : Entity
{
    [SerializeField] public float PICKUP_RADIUS = 5;
    private PlayerInput input;
    public PlayerInput Input => input;

    [SerializeField] private const float LIMIT_ANGLE = 45;
    private int xp = 0;
    [SerializeField] private float moveSpeed = 5, lookSpeed = 5;

    [SerializeField] public Camera firstPersonCamera, thirdPersonCamera;
    private Transform firstPerson, thirdPerson;
    [SerializeField] public Transform body;
    private Rigidbody rb;
    private float headBobPhase = 0;
    [SerializeField] private Transform groundPos;

    public Canvas InteractableMenu => interactableMenu;

    public int XP => xp;

    public bool touchingGrass = false;

    public Tweener currentCameraTween = null;

    /// <summary>
    /// Raised from Awake with the new player, before any Start runs.
    /// </summary>
    public static event Action<Player> PlayerSpawned;
    
    [SerializeField] private float cameraMovementShakeSpeed = 0.25F, cameraMovementShakeMagnitude = 0.025F;
    public static Player Instance;
    public Transform head;
    [SerializeField] private Canvas interactableMenu;

    [SerializeField] private Slider healthBar;
    [SerializeField] private Image damageIndicator;
    private PostProcessLayer thirdPersonProcessLayer;
    [SerializeField] private AudioClip grabSound;
    [SerializeField] private AudioClip throwSound;
    [SerializeField] private Transform playerDirection;
    [SerializeField] private Vector2 rotation;
    private Quaternion armFixLoc;
    [SerializeField] private Vector3 limitAngles;
    [SerializeField] private PostProcessVolume volume;
    private ColorGrading color;
    [SerializeField] private Stick stick;
    public bool thirdPersonTest = false;
    private bool wasOnThirdPersonBeforePausing = false;
    private Vector3 lastDir = new Vector3(0, 0, 0);

    /// <summary>
    /// Completes any running camera tween first so shakes never stack. SetUpdate(true) keeps the
    /// shake running while the time scale is slowed or zero.
    /// </summary>
    public void ShakeCamera(float shakeDuration, float shakeStrength, int shakeVibrato = 100, float shakeRandomness = 50, bool fadeOut = true)
    {
        if (currentCameraTween != null) currentCameraTween.Complete();
        currentCameraTween = firstPersonCamera.DOShakeRotation(shakeDuration, shakeStrength, shakeVibrato, shakeRandomness,
            fadeOut).SetUpdate(true);
    }
    
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    public override void Awake()
    {
        Application.targetFrameRate = 60;
        Instance = this;
        PlayerSpawned?.Invoke(this);

        // Without a PostProcessLayer on the third-person camera, it adds one that copies the
        // first-person camera's antialiasing and reads volumes on the "Volume" layer.
        if (thirdPersonCamera)
            if (!thirdPersonCamera.TryGetComponent(out thirdPersonProcessLayer))
            {
                PostProcessLayer l = thirdPersonCamera.AddComponent<PostProcessLayer>();
                l.volumeTrigger = thirdPersonCamera.transform;
                l.volumeLayer = LayerMask.GetMask("Volume");
                var firstPersonProcessLayer = firstPersonCamera.GetComponent<PostProcessLayer>();
                l.antialiasingMode = firstPersonProcessLayer.antialiasingMode;
            }
        
        // The interactable menu starts collapsed to zero scale and is hidden until something
        // scales it up.
        if (interactableMenu) interactableMenu.transform.localScale = Vector3.zero;

        input = GetComponent<PlayerInput>();
        rb = GetComponent<Rigidbody>();
        head = transform.Find("Head");

        firstPerson = firstPersonCamera.transform;
        if (thirdPersonCamera) thirdPerson = thirdPersonCamera.transform;

        // The cursor starts locked and hidden. UpdateCameraMode later frees it only in third
        // person after death.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        volume = FindObjectOfType<PostProcessVolume>();
        // color is only assigned when a volume exists, so Died tweens its saturation only then.
        if (volume) color = volume.profile.GetSetting<ColorGrading>();

        // The pause memory starts clear: only a pause in third person sets it.
        wasOnThirdPersonBeforePausing = false;

        // The direction marker starts on the player. Update then eases it toward position plus the
        // last move direction.
        if (playerDirection) playerDirection.position = transform.position;

        base.Awake();
    }

    public override void Start()
    {
        base.Start();
        UpdateCameraMode();

        // Subscribes so that pausing can force first person and unpausing can restore third
        // person.
        PauseHandler.Instance.PauseStatusChanged += PauseStatusChange;
    }

    public void Paused()
    {
        limitAngles = head.localEulerAngles;
    }

    public void AddXP(int x)
    {
        xp += x;
        PlayerUI.Instance.UpdateXP(xp);
    }

    public void PauseStatusChange()
    {
        // Pausing in third person switches to first person, where the pause UI is world-space and
        // aimed at with the head ray. The flag remembers to switch back on the next status change.
        if (PauseHandler.Paused && thirdPersonTest)
        {
            wasOnThirdPersonBeforePausing = thirdPersonTest;
            ChangeCameraMode();
        }
        else if (wasOnThirdPersonBeforePausing)
        {
            wasOnThirdPersonBeforePausing = false;
            ChangeCameraMode();
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, PICKUP_RADIUS);
    }

    /// <summary>
    /// Ignored while dead, within one unscaled second of the handler's last action, or while
    /// airborne. Snapping the body to the head's rotation first aligns the world-space menu with
    /// the view.
    /// </summary>
    private void HandlePause()
    {
        PauseHandler handler = PauseHandler.Instance;
        if (died) return;
        if (Time.unscaledTime <= handler.LastAction + 1) return;
        if (!touchingGrass) return;

        body.localRotation = head.localRotation;
            
        if (PauseHandler.Paused) handler.Resume(false);
        else handler.Pause(false);
    }

    public override void Update()
    {
        // Re-claims the static slot if another player cleared it.
        if (Instance == null) Instance = this;

        base.Update();

        // Health over MaxHealth fills the bar, and the red overlay's alpha is the missing
        // fraction, so they move in opposite directions.
        if (healthBar) healthBar.value = Health / MaxHealth;
        if (damageIndicator) damageIndicator.color = new Color(1, 0, 0, 1 - Health / MaxHealth);

        if (died && playerDirection) playerDirection.position = transform.position;
        
        if (input.actions["pause"].WasPressedThisFrame()) HandlePause();
        if (input.actions["debug.die"].WasPressedThisFrame()) TakeDamage(MaxHealth, this);
        if (input.actions["debug.respawn"].WasPressedThisFrame()) Respawn();

        if (!PauseHandler.Paused && !died)
        {
            if (input.actions["changecameramode"].WasPressedThisFrame()) ChangeCameraMode();
            if (input.actions["pickup"].WasPressedThisFrame()) PickUp();
            if (input.actions["drop"].WasPressedThisFrame()) Drop();
        }

        // Mouse-look runs even when paused or dead, so the head ray can aim at world-space
        // buttons.
        if (!thirdPersonTest)
        {
            if (PauseHandler.Paused || died)
            {
                Ray r = new Ray(head.position, head.forward);
                Debug.DrawRay(r.origin, r.direction, Color.red, 1);
                // Casts only against the "UI" layer. A hit on an interactable Button selects it,
                // and the click action presses it; any other hit clears the EventSystem selection.
                if (Physics.Raycast(r, out RaycastHit hit, Mathf.Infinity, LayerMask.GetMask("UI")))
                {
                    Debug.DrawRay(r.origin, hit.point, Color.blue, 1);
                    var button = hit.collider.gameObject.GetComponent<Button>();
                    if (button != null && button.IsInteractable())
                    {
                        button.Select();
                        if (input.actions["click"].WasPressedThisFrame()) button.onClick.Invoke();
                    }
                    else EventSystem.current.SetSelectedGameObject(null);
                }
            }

            Vector2 l = input.actions["look"].ReadValue<Vector2>();
            // Uses unscaled time so looking keeps working while death tweens slow or stop time.
            // Pitch is clamped to straight up or down (±90).
            rotation.x += l.x * lookSpeed * Time.unscaledDeltaTime;
            rotation.y = Mathf.Clamp(rotation.y - l.y * lookSpeed * Time.unscaledDeltaTime, -90, 90);

            if (PauseHandler.Paused || died)
            {
                // While paused or dead, yaw stays within LIMIT_ANGLE of the body. For example,
                // with body yaw 90 the head can turn only between 45 and 135.
                rotation.x = Mathf.Clamp(rotation.x, body.transform.localEulerAngles.y - LIMIT_ANGLE, body.transform.localEulerAngles.y + LIMIT_ANGLE);
            }
            
            head.localEulerAngles = new Vector3(rotation.y, rotation.x, 0);

            // Once head yaw is more than 20° from body yaw, the head rotation becomes the body's
            // target. The body then slerps toward it at 10×unscaled dt, keeping yaw only, so the
            // arms catch up with the view.
            if (!PauseHandler.Paused && !died && Math.Abs(head.localEulerAngles.y - body.localEulerAngles.y) > 20)
            {
                // fix arms not matching
                armFixLoc = head.localRotation;
            }
            
            Vector3 a3 = Quaternion.Slerp(body.localRotation, armFixLoc, 10 * Time.unscaledDeltaTime).eulerAngles;
            body.localEulerAngles = new Vector3(0, a3.y, 0);
        }
        
        // Movement, ground check, jump and head bob all stop while paused or dead.
        if (PauseHandler.Paused || died) return;

        Vector2 v = input.actions["move"].ReadValue<Vector2>();
        // Normalised, so diagonal input is no faster than straight input.
        Vector3 m = new Vector3(v.x, 0, v.y).normalized;
        Vector3 moveDir = new Vector3(0, 0, 0);
            
        if (thirdPersonTest && thirdPersonCamera)
        {
            if (m.magnitude > 0)
            {
                // In third person, input is turned into a world heading relative to the camera.
                // For example, input (1,0) gives Atan2 90°, and with camera yaw 30 the head and
                // body face 120°.
                float angle = Mathf.Atan2(m.x, m.z) * Mathf.Rad2Deg + thirdPerson.eulerAngles.y;
                head.rotation = Quaternion.Euler(0, angle, 0);
                body.rotation = Quaternion.Euler(0, angle, 0);
                moveDir = Quaternion.Euler(0, thirdPerson.eulerAngles.y, 0) * m;
            }
        }
        else
        {
            moveDir = Quaternion.Euler(0, thirdPersonTest ? thirdPerson.eulerAngles.y : head.localEulerAngles.y, 0) * m;
        }
        // Remembers the last non-zero direction so the marker keeps pointing that way while the
        // player stands still.
        if (moveDir.magnitude > 0) lastDir = moveDir;

        // Uses scaled deltaTime, unlike the movement below.
        if (playerDirection) playerDirection.position = Vector3.Lerp(playerDirection.position, transform.position + lastDir, 10 * Time.deltaTime);

        transform.position += moveDir * (moveSpeed * Time.unscaledDeltaTime);
        
        // A 0.25-unit linecast down from groundPos that ignores the "FirstPersonIgnore" layer. Its
        // result also gates jumping, head bob and pausing.
        touchingGrass = Physics.Linecast(groundPos.position, groundPos.position - new Vector3(0, 0.25f, 0), ~LayerMask.GetMask("FirstPersonIgnore"));

        if (input.actions["jump"].WasPressedThisFrame() && touchingGrass)
        {
            // VelocityChange adds 5 units/s upward whatever the mass.
            rb.AddForce(new Vector3(0, 5, 0), ForceMode.VelocityChange);
        }

        if (touchingGrass && v.magnitude > 0)
        {
            // The phase advances per frame by input strength times 0.25, and the camera's local
            // height is sin(phase)×0.025. Releasing input resets the phase and eases the camera
            // back to zero.
            headBobPhase += v.magnitude * cameraMovementShakeSpeed;
            firstPerson.localPosition = new Vector3(0, Mathf.Sin(headBobPhase) * cameraMovementShakeMagnitude, 0);
        }
        else
        {
            headBobPhase = 0;
            firstPerson.localPosition =
                Vector3.Lerp(firstPerson.localPosition, Vector3.zero, 10 * Time.unscaledDeltaTime);
        }
    }

    private void Drop()
    {
        Hand.Drop();
    }

    /// <summary>
    /// Scans colliders within PICKUP_RADIUS and keeps the closest dropped Item, skipping
    /// zero-scaled objects. For example, with dropped items at 2 and 3 units it takes the 2-unit
    /// one.
    /// </summary>
    private void PickUp()
    {
        Item nearestItem = null;
        float nearestDist = Mathf.Infinity;
        
        foreach (Collider c in Physics.OverlapSphere(transform.position, PICKUP_RADIUS))
        {
            if (c.transform.localScale == Vector3.zero) continue;
            if (!c.TryGetComponent(out Item item)) continue;
            if (!item.isDropped) continue;
            float distance = Vector3.Distance(transform.position, item.transform.position);
            if (distance < nearestDist)
            {
                nearestItem = item;
                nearestDist = distance;
            }
        }

        if (nearestItem == null) return;

        // Items that must be held are refused with a floating message while the Hand already has a
        // child. Other items are picked up anyway.
        if (nearestItem.ShouldGrab)
        {
            if (Hand.transform.childCount > 0)
            {
                Instantiate(PrefabHolder.Instance.hitText).Text("Your inventory is full!", nearestItem.transform.position);
                return;
            }
        }
            
        AudioSource.PlayOneShot(grabSound);

        nearestItem.PickUp(this);
    }
    
    public event Action CameraModeChanged;
    private void ChangeCameraMode()
    {
        thirdPersonTest = !thirdPersonTest;
        UpdateCameraMode();
    }

    private void UpdateCameraMode()
    {
        if (thirdPersonCamera)
            thirdPersonCamera.gameObject.SetActive(thirdPersonTest);
        // The MainCamera tag is swapped onto whichever camera is active.
        firstPersonCamera.tag = thirdPersonTest ? "Untagged" : "MainCamera";
        if (thirdPersonCamera)
            thirdPersonCamera.tag = thirdPersonTest ? "MainCamera" : "Untagged";

        PlayerUI.Instance.UpdateFromCameraMode();

        // The cursor is freed only in third person while dead. Otherwise it stays locked and
        // hidden.
        Cursor.lockState = thirdPersonTest && died ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = thirdPersonTest && died;
        CameraModeChanged?.Invoke();
    }

    public override void Died()
    {
        base.Died();
        // Resume(true) leaves any pause before the death sequence, and the held item is dropped.
        PauseHandler.Instance.Resume(true);
        Hand.Drop();
        limitAngles = head.transform.localEulerAngles;
        PlayerUI.Instance.ShowThem();

        // Three TimeHandler tweens, started at delays of 0, 1 and 2 seconds, give the death
        // slow-motion and then the freeze.
        TimeHandler.Instance.TweenTimeScale(.1f, .1f);
        TimeHandler.Instance.TweenTimeScale(1, 1).SetDelay(1);
        TimeHandler.Instance.TweenTimeScale(0, 1).SetDelay(2);
        // The saturation drop to -100 runs on unscaled time so it still finishes once time is
        // frozen.
        if (color != null) DOTween.To(x => color.saturation.value = x, color.saturation.value, -100, 1f).SetUpdate(true);
        // Frees all rotation and position locks, then blasts from one unit below and one unit
        // ahead of the player so the body topples.
        rb.constraints = RigidbodyConstraints.None;
        rb.AddExplosionForce(500, transform.position + new Vector3(0, -1, 0) + transform.forward, 500);

        if (thirdPersonTest)
        {
            // In third person, it disables camera input and frees the cursor so the death-screen
            // button can be clicked.
            var deathInput = FindObjectOfType<CinemachineInputProvider>();
            if (deathInput) deathInput.enabled = false;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    public override void Damaged(float dm)
    {
        base.Damaged(dm);

        // The hit shake uses a 0.25s duration, strength 10, one vibration and LIMIT_ANGLE as
        // randomness, and it replaces any running shake.
        if (currentCameraTween != null) currentCameraTween.Complete();
        currentCameraTween = firstPersonCamera.DOShakeRotation(.25f, 10, 1, LIMIT_ANGLE).SetUpdate(true);
    }

    public void Respawn()
    {
        Debug.Log("Respawning!");
        // Shuts down networking before reloading scene 0.
        if (NetworkManager.Singleton) NetworkManager.Singleton.Shutdown();
        int currentSceneIndex = SceneManager.GetActiveScene().buildIndex;
        SceneManager.LoadScene(0);
        SceneManager.UnloadSceneAsync(currentSceneIndex);
        // Restores normal time, since the death tweens may have left the time scale at zero, and
        // sets the fixed step to 0.02 at scale 1.
        Time.timeScale = 1f;
        Time.fixedDeltaTime = Time.timeScale * 0.02f;
    }
}
