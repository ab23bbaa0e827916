/*
 * Declares UI helpers: a message box whose promise yields the chosen result, a loading indicator
 * toggle, and item or set purchases reporting a PurchaseErrorType.
 */
using Newtonsoft.Json.Linq;

public interface IUiHelperService {
    Task.ComplitionPromise<MessageBoxResultType> ShowMessage(string message, string title, MessageBoxButtonType buttonType, MessageBoxIcon icon);

    void ShowLoading();
    void HideLoading();

    Task.ErrorPromise<PurchaseErrorType> PurchaseItem(long itemId, long cost);
    Task.ErrorPromise<PurchaseErrorType> PurchaseSet(long setId, long cost);
}
