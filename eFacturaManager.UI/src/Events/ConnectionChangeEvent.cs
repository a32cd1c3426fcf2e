/*
 * Declares the Prism pub/sub events that view models use to signal one another. Events without a
 * payload mark a request or its completion, and typed events carry a flag, a string or a progress
 * value.
 */
using Prism.Events;

namespace eFacturaManager.UI.Events
{
    public class ConnectionChangeEvent : PubSubEvent<bool>
    {
    }
    public class EFacturaExportCompletedEvent : PubSubEvent
    {
    }
    public class EFacturaExportEvent : PubSubEvent
    {
    }
    public class ExportCompletedEvent : PubSubEvent
    {
    }
    public class ExportEvent : PubSubEvent
    {
    }

    public class LicenseRefreshEvent : PubSubEvent<bool>
    {
    }
    public class LoadCompletedEvent : PubSubEvent
    {
    }
    /// <summary>
    /// Because this event is internal, only code in this assembly can name it when calling
    /// GetEvent.
    /// </summary>
    internal class LoadEvent : PubSubEvent
    {
    }
    public class OpenDetailViewEvent : PubSubEvent<string>
    {
    }
    public class ProgressUpdateEvent : PubSubEvent<double> { }
    public class SwitchMenuEvent : PubSubEvent<bool>
    {
    }
    public class ToggleMenuEvent : PubSubEvent<bool>
    {
    }
    /// <summary>
    /// Published after each update check; subscribers read the result from IUpdateService.
    /// </summary>
    public class UpdateRefreshEvent : PubSubEvent
    {
    }
}
