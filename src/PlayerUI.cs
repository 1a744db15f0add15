/*
 * Holds the player's HUD and death screen. Instance is set in Awake. Player.Start calls
 * UpdateFromCameraMode, which moves the canvases between screen overlay in third person and world
 * space attached to the player's body and head in first person. The death screen starts hidden,
 * and ShowThem fades it in on unscaled time when the player dies.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI title, subtitle;
    [SerializeField] private Button respawnButton;
    [SerializeField] private Notification notificationPrefab;
    [SerializeField] private TextMeshProUGUI xpText, xpTextOnDeathScreen;
    [SerializeField] private Canvas headCanvas;
    
    [SerializeField] private Canvas canvas;

    public static PlayerUI Instance;
    void Awake()
    {
        HideThem();
        Instance = this;
    }

    void Start()
    {
        canvas = GetComponent<Canvas>();
        UpdateFromCameraMode();
    }

    public void UpdateFromCameraMode()
    {
        // In first person, the main canvas follows the body and the head canvas follows the head,
        // so their buttons can be hit by the head raycast.
        transform.SetParent(Player.Instance.thirdPersonTest ? null : Player.Instance.body);
        canvas.renderMode = Player.Instance.thirdPersonTest ? RenderMode.ScreenSpaceOverlay : RenderMode.WorldSpace;
        
        headCanvas.transform.SetParent(Player.Instance.thirdPersonTest ? null : Player.Instance.head);
        headCanvas.renderMode = Player.Instance.thirdPersonTest ? RenderMode.ScreenSpaceOverlay : RenderMode.WorldSpace;

        if (!Player.Instance.thirdPersonTest)
        {
            // Places the canvases one unit in front: the main one half a unit higher, the head one
            // at eye level.
            canvas.transform.localPosition = new Vector3(0, .5f, 1);
            canvas.transform.localRotation = Quaternion.identity;
            
            headCanvas.transform.localPosition = new Vector3(0, 0, 1);
            headCanvas.transform.localRotation = Quaternion.identity;
        }

        UpdateColliders(canvas);
        UpdateColliders(headCanvas);
    }

    /// <summary>
    /// Only colliders that are already enabled are cycled off and on, so disabled ones stay off.
    /// </summary>
    public static void UpdateColliders(Component c)
    {
        foreach (Collider col in c.GetComponentsInChildren<Collider>())
        {
            if (!col.enabled) continue;
            col.enabled = false;
            col.enabled = true;
        }
    }

    /// <summary>
    /// A staged reveal: the title at 0s, the subtitle at 1s, the XP line and button image at 2s,
    /// and the button label at 3s. Only after that does the button become clickable.
    /// </summary>
    public void ShowThem()
    {
        title.DOFade(1, 2).SetUpdate(true);
        DOTween.To(x => title.characterSpacing = x, title.characterSpacing, 10, 1);
        subtitle.DOFade(1, 2).SetDelay(1).SetUpdate(true);

        // The first call replaces the "{0}" placeholder with the current XP. Later calls find no
        // placeholder and leave the text as it is.
        xpTextOnDeathScreen.text = xpTextOnDeathScreen.text.Replace("{0}", Player.Instance.XP.ToString());
        xpTextOnDeathScreen.DOFade(1, 2).SetUpdate(true).SetDelay(2);

        respawnButton.image.DOFade(1, 1).SetUpdate(true).SetDelay(2);
        respawnButton.GetComponentInChildren<TextMeshProUGUI>().DOFade(1, 1).SetUpdate(true).SetDelay(3).OnComplete(() => respawnButton.interactable = true);
    }

    public void HideThem()
    {
        title.alpha = 0;
        subtitle.alpha = 0;
        xpTextOnDeathScreen.alpha = 0;
    }

    public void UpdateXP(int xp)
    {
        xpText.text = xp.ToString() + " XP";
    }

    public void Respawn()
    {
        Player.Instance.Respawn();
    }

    public void SpawnNotification(string title, string subtitle)
    {
        Notification n = Instantiate(notificationPrefab, transform);
        n.title.text = title;
        n.subtitle.text = subtitle;
        n.Appear();
    }
}
