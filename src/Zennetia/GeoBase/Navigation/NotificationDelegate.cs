namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Called when a notification is raised for a navigation event.
    /// </summary>
    public delegate void NotificationDelegate(object sender, NavigationEvent e);
}
