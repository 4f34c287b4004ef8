/*
 * The menu layer: MenuManager opens and closes the MenuWindows of the scene by name. Popup windows
 * open over the current menu, other windows replace it; every change is announced through the
 * MenuOpen/MenuOpened and MenuClose/MenuClosed events, and opened windows are kept in WindowsCycle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    private static MenuManager instance;

    /// <summary>The application's menu manager; it outlives scene loads and finds each scene's windows by name.</summary>
    public static MenuManager Instance { get { return SceneSingleton.Get(ref instance); } }

    public event Action<MenuWindow> MenuOpen;
    public event Action<MenuWindow> MenuOpened;
    public event Action<MenuWindow> MenuClose;
    public event Action<MenuWindow> MenuClosed;

    public MenuWindow CurrentMenu { get; private set; }
    public MenuWindow CurrentPopupMenu { get; private set; }

    /// <summary>Windows opened since the last non-popup menu, in opening order.</summary>
    public List<MenuWindow> WindowsCycle = new List<MenuWindow>();

    /// <summary>Number of windows opened in the current cycle.</summary>
    public int WindowsInCycle { get { return WindowsCycle.Count; } }

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public MenuWindow GetMenu(string menuName)
    {
        foreach (MenuWindow window in MenuWindow.Windows)
        {
            if (window.name == menuName)
            {
                return window;
            }
        }
        return null;
    }

    public void OpenMenu(string menuName)
    {
        OpenMenu(GetMenu(menuName));
    }

    public void OpenMenu(MenuWindow menu)
    {
        if (menu == null || menu.CurrentMenuState == MenuWindow.MenuState.Open)
        {
            return;
        }
        if (menu.isPopup)
        {
            if (CurrentPopupMenu != null)
            {
                CloseMenu(CurrentPopupMenu);
            }
            CurrentPopupMenu = menu;
        }
        else
        {
            if (CurrentPopupMenu != null)
            {
                CloseMenu(CurrentPopupMenu);
            }
            if (CurrentMenu != null)
            {
                CloseMenu(CurrentMenu);
            }
            CurrentMenu = menu;
            WindowsCycle.Clear();
        }
        WindowsCycle.Add(menu);
        if (MenuOpen != null) MenuOpen(menu);
        menu.Open();
        if (MenuOpened != null) MenuOpened(menu);
    }

    public void CloseMenu(string menuName)
    {
        CloseMenu(GetMenu(menuName));
    }

    public void CloseMenu(MenuWindow menu)
    {
        if (menu == null || menu.CurrentMenuState == MenuWindow.MenuState.Closed)
        {
            return;
        }
        if (MenuClose != null) MenuClose(menu);
        menu.Close();
        WindowsCycle.Remove(menu);
        if (menu == CurrentPopupMenu)
        {
            CurrentPopupMenu = null;
        }
        if (menu == CurrentMenu)
        {
            CurrentMenu = null;
        }
        if (MenuClosed != null) MenuClosed(menu);
    }
}

/// <summary>
/// A menu screen; its GameObject is shown while the window is open. Windows start closed and are
/// known to the MenuManager from their Awake until they are destroyed; a window not opened by then
/// is hidden at the end of its first frame, once the scripts inside it have started.
/// </summary>
public class MenuWindow : MonoBehaviour
{
    public enum MenuState { Closed, Opening, Open, Closing }

    internal static readonly List<MenuWindow> Windows = new List<MenuWindow>();

    private void Awake()
    {
        Windows.Add(this);
    }

    private IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        if (CurrentMenuState == MenuState.Closed)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        Windows.Remove(this);
    }

    /// <summary>A popup opens over the current menu instead of replacing it.</summary>
    public bool isPopup;

    public MenuState CurrentMenuState { get; private set; }

    public void Open()
    {
        CurrentMenuState = MenuState.Opening;
        gameObject.SetActive(true);
        CurrentMenuState = MenuState.Open;
    }

    public void Close()
    {
        CurrentMenuState = MenuState.Closing;
        gameObject.SetActive(false);
        CurrentMenuState = MenuState.Closed;
    }
}
