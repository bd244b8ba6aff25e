/*
 * Relays main-screen button taps as events. Each Handle method raises its event only when
 * something has subscribed, so a tap with no listener is ignored.
 */
using UnityEngine;

public class MainScreenEvents
{
    public delegate void CallStoreScreen();
    public event CallStoreScreen OnCallStoreScreen;
    public delegate void CallNewsMessages();
    public event CallNewsMessages OnCallNewsMessages;
    public delegate void CallSettingsMenu();
    public event CallSettingsMenu OnCallSettingsMenu;
    public delegate void CallTeamEdit();
    public event CallTeamEdit OnCallTeamEdit;

    public delegate void CallFacebookConnect();
    public event CallFacebookConnect OnCallFacebookConnect;
    public delegate void CallHomeScreenHelp();
    public event CallHomeScreenHelp OnCallHomeScreenHelp;

    
    public void HandleCallSettingsMenu()
    {
        // Handle the event
        if (OnCallSettingsMenu != null)
            OnCallSettingsMenu();
    }

    public void HandleNewsMessages()
    {
        if (OnCallNewsMessages != null)
            OnCallNewsMessages();

    }

    public void HandleStoreScreen()
    {
        // Handle the event
        if (OnCallStoreScreen != null)
            OnCallStoreScreen();
    }
    public void HandleTeamEdit()
    {
        // Handle the event
        if (OnCallTeamEdit != null)
            OnCallTeamEdit();
    }
    public void HandleFacebookConnect()
    {
        // The Facebook event is also held back while Game.fbManager is null.
        if (OnCallFacebookConnect != null && Game.fbManager != null)
            OnCallFacebookConnect();
    }

    /// <summary>
    /// Raises OnCallHomeScreenHelp, which is what NextGameScreen's help button calls.
    /// </summary>
    public void HandleNextGameScreenHelp()
    {
        if (OnCallHomeScreenHelp != null)
            OnCallHomeScreenHelp();
    }
   


}
