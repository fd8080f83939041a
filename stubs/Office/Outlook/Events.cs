// Stand-in for Microsoft.Office.Interop.Outlook (not served by any registry): the event interfaces and delegates the add-in hooks.
namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ItemEvents_10_SendEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_OpenEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_AttachmentAddEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_AttachmentRemoveEventHandler(Attachment Attachment);

    /// <summary>
    /// Events of an item. Send and Close share their names with item methods, so callers reach
    /// them by casting the item to this interface.
    /// </summary>
    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_SendEventHandler Send;
        event ItemEvents_10_WriteEventHandler Write;
        event ItemEvents_10_OpenEventHandler Open;
        event ItemEvents_10_CloseEventHandler Close;
        event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
        event ItemEvents_10_AttachmentRemoveEventHandler AttachmentRemove;
    }

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public interface ItemsEvents_Event
    {
        event ItemsEvents_ItemAddEventHandler ItemAdd;
    }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public delegate void InspectorEvents_10_CloseEventHandler();

    /// <summary>Inspector events; Close shares its name with <see cref="Inspector.Close"/>.</summary>
    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
    }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void ApplicationEvents_11_QuitEventHandler();

    /// <summary>Application events; Quit shares its name with <see cref="_Application.Quit"/>.</summary>
    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
        event ApplicationEvents_11_QuitEventHandler Quit;
    }
}
