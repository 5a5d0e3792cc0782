/*
 * Toggle that joins its parent's ToggleGroup on Awake, re-raises value changes through an event
 * carrying the toggle itself, and keeps its graphic's sprite or colour in step with isOn. The
 * visual refresh runs on a value change, on enable and on SetIsOnWithoutNotify; changing
 * interactable alone does not trigger it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LanrolinToggle : Toggle, ITooltipHolder
{
    [Serializable]
    public class LanrolinToggleEvent : UnityEvent<LanrolinToggle> { }

    public GameObject _tooltip;

    public LanrolinToggleEvent onToggleValueChanged = new LanrolinToggleEvent();

    public bool _needShowTooltip = true;

    public bool playSoundOnEvents = true;

    public bool toggleBySprite;

    public Sprite offStateSprite;

    public Sprite onStateSprite;

    public bool toggleByColor;

    public Color offColor;

    public Color onColor;


    public string tooltipText { get; set; }

    public GameObject Tooltip => _tooltip;

    protected override void Awake()
    {
        Transform parent = transform.parent;
        // Only a ToggleGroup on the direct parent is used; without one, any group set in the
        // Inspector stays.
        ToggleGroup group = parent?.GetComponent<ToggleGroup>();
        if (group != null)
        {
            this.group = group;
        }

        base.Awake();

        // Listeners run in the order they were added, so onToggleValueChanged subscribers run
        // before the visuals are refreshed.
        onValueChanged.AddListener(value =>
        {
            onToggleValueChanged.Invoke(this);
        });
        onValueChanged.AddListener(value =>
        {
            UpdateTargetGraphicVisualState();
        });


    }

    protected override void OnEnable()
    {
        base.OnEnable();
        UpdateTargetGraphicVisualState();
    }

    /// <summary>
    /// This method hides the base method rather than overriding it, so a call through a
    /// Toggle-typed reference skips the visual refresh.
    /// </summary>
    public new void SetIsOnWithoutNotify(bool value)
    {
        base.SetIsOnWithoutNotify(value);
        UpdateTargetGraphicVisualState();
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);

        if (_needShowTooltip && _tooltip != null)
        {
            _tooltip.SetActive(true);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);

        if (_needShowTooltip && _tooltip != null)
        {
            _tooltip.SetActive(false);
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (!interactable)
        {
            return;
        }

        // The base handler is not called; any pointer button flips isOn, and the isOn setter
        // raises onValueChanged when the value changes.
        isOn = !isOn;
    }

    public void UpdateTargetGraphicVisualState()
    {
        // The checkmark graphic takes priority over targetGraphic, and sprite mode takes priority
        // over colour mode; only colour mode shows grey when not interactable. The chosen graphic
        // must be an Image.
        if (graphic != null)
        {
            if (toggleBySprite)
            {
                if (isOn)
                {
                    (graphic as Image).sprite = onStateSprite;
                }
                else
                {
                    (graphic as Image).sprite = offStateSprite;
                }
            }
            else if (toggleByColor)
            {
                // Example: with toggleByColor and interactable false, the graphic is grey whatever
                // isOn is.
                if (!interactable)
                {
                    (graphic as Image).color = Color.gray;
                }
                else if (isOn)
                {
                    (graphic as Image).color = onColor;
                }
                else
                {
                    (graphic as Image).color = offColor;
                }
            }
        }
        else if (targetGraphic != null)
        {
            if (toggleBySprite)
            {
                if (isOn)
                {
                    (targetGraphic as Image).sprite = onStateSprite;
                }
                else
                {
                    (targetGraphic as Image).sprite = offStateSprite;
                }
            }
            else if (toggleByColor)
            {
                if (!interactable)
                {
                    (targetGraphic as Image).color = Color.gray;
                }
                else if (isOn)
                {
                    (targetGraphic as Image).color = onColor;
                }
                else
                {
                    (targetGraphic as Image).color = offColor;
                }
            }
        }
    }
}
