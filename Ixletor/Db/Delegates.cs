namespace Ixletor.Db;

/// <summary>
/// Delegate type for handling entity change notifications.
/// </summary>
/// <param name="sender">The entity that triggered the event.</param>
/// <param name="e">Event arguments containing additional information.</param>
public delegate void EntityChangedEventHandler(object sender, EntityChangedEventArgs e);
