/*
 * Touch buttons: a Button listens to the ObserverCollider on its object and raises ButtonDown and
 * ButtonUp; a ButtonCommand reacts to the release of the Button beside it; a Label shows a text
 * through the sprite font on its object.
 */
using System;
using UnityEngine;

public class Button : MonoBehaviour
{
    public ObserverCollider observerCollider;

    public event Action<Button> ButtonDown;
    public event Action<Button> ButtonUp;

    protected virtual void Awake()
    {
        if (observerCollider == null)
        {
            observerCollider = GetComponent<ObserverCollider>();
        }
        if (observerCollider != null)
        {
            observerCollider.TouchDown += HandleTouchDown;
            observerCollider.TouchUp += HandleTouchUp;
        }
    }

    private void HandleTouchDown(ObserverTouch touch)
    {
        OnButtonDown();
    }

    private void HandleTouchUp(ObserverTouch touch)
    {
        OnButtonUp();
    }

    protected virtual void OnButtonDown()
    {
        if (ButtonDown != null) ButtonDown(this);
    }

    protected virtual void OnButtonUp()
    {
        if (ButtonUp != null) ButtonUp(this);
    }
}

public class ButtonCommand : MonoBehaviour
{
    protected Button button;

    protected virtual void Awake()
    {
        button = GetComponent<Button>();
        if (button != null)
        {
            button.ButtonUp += HandleButtonUp;
        }
    }

    protected virtual void HandleButtonUp(Button sender)
    {
    }
}

/// <summary>Closes the menu window the button sits in.</summary>
public class CloseMenuCommand : ButtonCommand
{
    protected override void HandleButtonUp(Button sender)
    {
        MenuWindow window = GetComponentInParent<MenuWindow>();
        if (window != null && MenuManager.Instance != null)
        {
            MenuManager.Instance.CloseMenu(window);
        }
    }
}

public class Label : MonoBehaviour
{
    private string text;

    public string Text
    {
        get { return text; }
        set
        {
            text = value;
            exSpriteFont font = GetComponent<exSpriteFont>();
            if (font != null)
            {
                font.text = value;
            }
        }
    }
}
