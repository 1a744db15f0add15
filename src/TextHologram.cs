/*
 * A floating label for its parent object, titled with the parent Item's Name or else the parent's
 * name. Callers move it with UpdatePosition and fade its three texts with UpdateVisibility.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

// ReSharper disable once CheckNamespace

public class TextHologram : MonoBehaviour {
    public TextMeshProUGUI text;
    public TextMeshProUGUI subtitle;
    public TextMeshProUGUI description;

    private float dur = 0.5f;

    /// <summary>
    /// Expects children named Title, Subtitle and Description. The label starts invisible at the
    /// parent's origin until UpdateVisibility fades it in.
    /// </summary>
    private void Awake() {
        text = transform.Find("Title").GetComponent<TextMeshProUGUI>();
        subtitle = transform.Find("Subtitle").GetComponent<TextMeshProUGUI>();
        description = transform.Find("Description").GetComponent<TextMeshProUGUI>();
        this.transform.localPosition = Vector3.zero;
        text.alpha = 0f;
        subtitle.alpha = 0f;
        description.alpha = 0f;
        text.text = GetName();
        subtitle.text = "";
        description.text = "";
    }

    private string GetName() {
        // The Item's Name is used only when the parent has an Item component whose item field is
        // set. Otherwise the GameObject's name is used.
        if (transform.parent.TryGetComponent(out Item item)) if (item.item) return item.item.Name;
        return this.transform.parent.name;
    }

    public void UpdatePosition(bool shouldDisplay) {
        // Eases toward 0.5 above the parent when shown, or to the parent's position when hidden.
        // At 60 fps the factor is about 0.17, so each frame closes about 17% of the remaining gap.
        // It needs calling every frame.
        transform.position = Vector3.Lerp(transform.position,
            transform.parent.position + new Vector3(0, shouldDisplay ? 0.5f : 0f, 0),
            10f * Time.deltaTime);
    }

    public void UpdateVisibility(bool shouldDisplay) {
        // All three texts fade to full or zero alpha over dur, 0.5 s.
        text.DOFade(shouldDisplay ? 1 : 0, dur);
        subtitle.DOFade(shouldDisplay ? 1 : 0, dur);
        description.DOFade(shouldDisplay ? 1 : 0, dur);
    }
}
