// The scene that a Unity editor would hold for the scanner app: its objects, their components,
// the wired fields and the buttons' calls. Player builds it at start, and the tests build the same.
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Every helper is private and Build is the only public member; Program calls Build once before
/// Engine.Start, and each call makes a whole new set of objects.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Parents with worldPositionStays false, then sets the object's own active flag, so an object
    /// made active under an inactive parent is active itself but not in the hierarchy; a null
    /// parent leaves a root object.
    /// </summary>
    static GameObject Make(string name, GameObject parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Each label gets its own child object of that name; with no text given it starts as the empty
    /// string, to be filled by the script it is wired to.
    /// </summary>
    static TMP_Text Label(string name, GameObject parent, string text = "")
    {
        TMP_Text label = Make(name, parent).AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// Every button gets an Image before its Button, and its caption is a legacy Text on a child
    /// named Label, not a TMP_Text. A null click adds no listener, so such a button does nothing
    /// until some other code adds one. The active flag lets a button start hidden, as the search's
    /// Cancel and the sales order's back button do.
    /// </summary>
    static GameObject MakeButton(string name, GameObject parent, UnityAction click, string label, bool active = true)
    {
        GameObject go = Make(name, parent, active);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        if (click != null)
            button.onClick.AddListener(click);
        Make("Label", go).AddComponent<Text>().text = label;
        return go;
    }

    /// <summary>A dialog of the main view whose back button closes it and shows the search again.</summary>
    static GameObject Dialog(string name, GameObject parent, string message, string back, GameObject mainWrapper)
    {
        // The dialog starts hidden, and its back button is named by the back argument but always
        // captioned Back. The lambda captures this dialog and mainWrapper, so each click acts on
        // those two objects; every call in Build passes the search's MainWrapper.
        GameObject dialog = Make(name, parent, false);
        Label(name + "Message", dialog, message);
        MakeButton(back, dialog, () => { dialog.SetActive(false); mainWrapper.SetActive(true); }, "Back");
        return dialog;
    }

    /// <summary>A list entry: its image, button, text, selection toggle, marks and accent image.</summary>
    static T Entry<T>(string name, GameObject parent) where T : MyFieldButton, new()
    {
        // The Button is added with no listener. The selection toggle sits on a hidden Select
        // child, the Checkmark and Failed marks start hidden, and Accent stays shown. T is
        // MyFieldButton for the field template and MyTicketButton for the ticket template, which
        // Build then gives seven more labels.
        GameObject go = Make(name, parent);
        go.AddComponent<Image>();
        go.AddComponent<Button>();
        T entry = go.AddComponent<T>();
        entry.FieldButtonText = Label("Label", go);
        GameObject select = Make("Select", go, false);
        select.AddComponent<Image>();
        entry.FieldToggle = select.AddComponent<Toggle>();
        entry.ValidationCheckmark = Make("Checkmark", go, false);
        entry.ValidationCheckmark.AddComponent<Image>();
        entry.ValidationFailImage = Make("Failed", go, false);
        entry.ValidationFailImage.AddComponent<Image>();
        Make("Accent", go).AddComponent<Image>();
        return entry;
    }

    /// <summary>
    /// The cast to RectTransform needs Make's object to carry a RectTransform, or it throws
    /// InvalidCastException; callers keep only the ScrollRect's GameObject.
    /// </summary>
    static ScrollRect List(string name, string content, GameObject parent)
    {
        ScrollRect list = Make(name, parent).AddComponent<ScrollRect>();
        list.content = (RectTransform)Make(content, list.gameObject).transform;
        return list;
    }

    /// <summary>
    /// Only non-public instance fields are searched, and a private field of a base class is not
    /// found. With no match GetField returns null and SetValue throws NullReferenceException, so
    /// renaming one of ErrorPanel's fields makes Build fail at start.
    /// </summary>
    static void SetPrivate(object target, string field, object value)
    {
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>
    /// Objects are made in four stages: login, the main view with its views and menu, the scanner
    /// overlays and error panel, then the templates. The scripts' fields are wired last. The same
    /// domain string goes to the DOMAIN of the authenticator, the search, the orders, the stats and
    /// the camera scanner.
    /// </summary>
    public static void Build(string domain)
    {
        // App stays active and holds the Authenticator, the TypeOfScanner and one AudioSource that
        // both the keyboard and the camera scanner get as their scan sound.
        GameObject app = Make("App", null);
        Authenticator auth = app.AddComponent<Authenticator>();
        TypeOfScanner scannerType = app.AddComponent<TypeOfScanner>();
        AudioSource sound = app.AddComponent<AudioSource>();

        // Login
        GameObject authParent = Make("AuthParent", null);
        // Of the three login views only AuthView starts shown; LoadingView and ErrorView start
        // hidden, and all three are handed to the Authenticator at the end.
        GameObject authView = Make("AuthView", authParent);
        Label("CodePrompt", authView, "Enter your six-digit app code");
        TMP_InputField codeInput = Make("CodeInput", authView).AddComponent<TMP_InputField>();
        // The method group binds to this auth instance now, even though its fields are only wired
        // at the end of Build; all of that happens before any click can run.
        MakeButton("LoginButton", authView, auth.Authenticate, "Log in");
        GameObject loadingView = Make("LoadingView", authParent, false);
        Label("LoadingViewMessage", loadingView, "Loading...");
        GameObject errorView = Make("ErrorView", authParent, false);
        Label("ErrorViewMessage", errorView, "The app code was not accepted, or the server could not be reached.");
        // Try again only swaps ErrorView for AuthView and sends nothing to the Authenticator.
        MakeButton("TryAgainButton", errorView, () => { errorView.SetActive(false); authView.SetActive(true); }, "Try again");

        // Main view and its views
        GameObject mainView = Make("MainView", null, false);
        AppManager appManager = mainView.AddComponent<AppManager>();
        Image header = Make("Header", mainView).AddComponent<Image>();
        Image solidBG = Make("SolidBG", mainView).AddComponent<Image>();
        GameObject menu = Make("Menu", mainView);

        // Each view under MainView starts hidden; the menu's buttons show them one at a time.
        GameObject keyboardView = Make("KeyboardView", mainView, false);
        InputScanner inputScanner = keyboardView.AddComponent<InputScanner>();
        inputScanner.PlaceHolder = Label("PlaceHolder", keyboardView);
        inputScanner.input = Make("ScanInput", keyboardView).AddComponent<TMP_InputField>();

        GameObject searchView = Make("SearchView", mainView, false);
        SearchByField search = searchView.AddComponent<SearchByField>();
        search.MainWrapper = Make("MainWrapper", searchView);
        search.srcInput = Make("SearchInput", search.MainWrapper).AddComponent<TMP_InputField>();
        // Cancel starts hidden and calls EndSearch, while Fields calls RevertToFields; both are
        // bound to this search instance.
        search.CancelSearchButton = MakeButton("CancelSearchButton", search.MainWrapper, search.EndSearch, "Cancel", false);
        MakeButton("FieldsButton", search.MainWrapper, search.RevertToFields, "Fields");
        // The field list is nested: the hidden FieldsPanel carries the scroller background image,
        // and its FieldList child carries the EnhancedScroller.
        search.FieldsPanel = Make("FieldsPanel", search.MainWrapper, false);
        search.scrollerBG = search.FieldsPanel.AddComponent<Image>();
        search.EnhancedScrollerParent = Make("FieldList", search.FieldsPanel);
        search.Scroller = search.EnhancedScrollerParent.AddComponent<EnhancedScroller>();
        search.DOMAIN = domain;

        GameObject ordersPanel = Make("OrdersPanel", mainView, false);
        OrderInfo orders = ordersPanel.AddComponent<OrderInfo>();
        // MainContent and SalesOrderContent both start hidden inside OrdersPanel. Each has its own
        // list, Validate button, Validating label and back button.
        orders.MainContent = Make("MainContent", ordersPanel, false);
        orders.TicketGroupHeader = Make("TicketGroupHeader", orders.MainContent, false);
        orders.TicketGroupHeader.AddComponent<TMP_Text>();
        MakeButton("BackButton", orders.TicketGroupHeader, null, "Back");
        orders.MultiTicketSelectPanel = List("MultiTicketSelectPanel", "OrderList", orders.MainContent).gameObject;
        // Both Validate buttons, here and for the sales order, call the same
        // ValidateAllFieldSelections on this OrderInfo.
        orders.ValidateAllButton = MakeButton("ValidateAllButton", orders.MainContent, orders.ValidateAllFieldSelections, "Validate");
        // The Validating text is kept as the label's GameObject. Label makes it active, and it is
        // hidden on the next line, so it starts off screen.
        orders.ValidateButtonGraphic = Label("ValidateButtonGraphic", orders.MainContent, "Validating...").gameObject;
        orders.ValidateButtonGraphic.SetActive(false);
        orders.SalesOrderContent = Make("SalesOrderContent", ordersPanel, false);
        orders.SalesOrderDetailsGroup = Make("SalesOrderDetails", orders.SalesOrderContent, false);
        SalesOrderDetailPanel details = orders.SalesOrderDetailsGroup.AddComponent<SalesOrderDetailPanel>();
        details.orderNumber = Label("OrderNumber", orders.SalesOrderDetailsGroup);
        details.orderName = Label("OrderName", orders.SalesOrderDetailsGroup);
        details.orderEmail = Label("OrderEmail", orders.SalesOrderDetailsGroup);
        details.orderDate = Label("OrderDate", orders.SalesOrderDetailsGroup);
        details.orderTotal = Label("OrderTotal", orders.SalesOrderDetailsGroup);
        orders.SalesOrderTicketSelectPanel = List("SalesOrderTicketSelectPanel", "TicketList", orders.SalesOrderContent).gameObject;
        orders.ValidateSalesOrderButton = MakeButton("ValidateSalesOrderButton", orders.SalesOrderContent, orders.ValidateAllFieldSelections, "Validate");
        orders.ValidateSalesOrderGraphic = Label("ValidateSalesOrderGraphic", orders.SalesOrderContent, "Validating...").gameObject;
        orders.ValidateSalesOrderGraphic.SetActive(false);
        orders.SalesOrderBackButton = MakeButton("SalesOrderBackButton", orders.SalesOrderContent, null, "Back", false);
        orders.DOMAIN = domain;

        // All three dialogs sit under MainView, and their back buttons show the search's
        // MainWrapper whichever view opened them. The loading dialog is shared by the input
        // scanner, the search, the orders and the stats.
        GameObject loadingDialog = Dialog("LoadingDialog", mainView, "Loading...", "LoadingBackButton", search.MainWrapper);
        GameObject validSelection = Dialog("ValidSelection", mainView, "Valid", "ValidBackButton", search.MainWrapper);
        GameObject invalidSelection = Dialog("InvalidSelection", mainView, "Invalid", "InvalidBackButton", search.MainWrapper);
        // This InvalidValue label lives in the Invalid dialog and goes to the orders. The two
        // scanners get the separate InvalidBarcode label of ScanResult.
        orders.InvalidBarcode = Label("InvalidValue", invalidSelection);

        GameObject statsView = Make("StatsView", mainView, false);
        Stats stats = statsView.AddComponent<Stats>();
        stats.MainContent = Make("StatsContent", statsView);
        stats.today = Label("Today", stats.MainContent);
        stats.validText = Label("ValidScans", stats.MainContent);
        stats.invalidText = Label("InvalidScans", stats.MainContent);
        stats.Scroller = Make("ScanList", stats.MainContent).AddComponent<EnhancedScroller>();
        stats.LoadingDialog = loadingDialog;
        stats.DOMAIN = domain;

        // Declared outside the array so that the assignment inside its initializer keeps the
        // refresh button for auth.refreshODataButton below.
        GameObject refreshButton;
        // These six buttons keep this order in appManager.AllButtons. Keyboard, Search and Stats
        // run DisableAllViews before SetActive(true) on their own view, and that view is itself
        // one of AllViews.
        GameObject[] menuButtons =
        {
            MakeButton("ScanButton", menu, scannerType.EnableScanner, "Scan"),
            MakeButton("KeyboardButton", menu, () => { appManager.DisableAllViews(); keyboardView.SetActive(true); }, "Keyboard"),
            MakeButton("SearchButton", menu, () => { appManager.DisableAllViews(); searchView.SetActive(true); }, "Search"),
            MakeButton("StatsButton", menu, () => { appManager.DisableAllViews(); statsView.SetActive(true); }, "Stats"),
            refreshButton = MakeButton("RefreshButton", menu, auth.HardRefreshData, "Refresh data"),
            MakeButton("LogoutButton", menu, appManager.Logout, "Log out")
        };
        // Refreshing data starts hidden in the menu and goes to the Authenticator as
        // refreshODataPending.
        GameObject refreshPending = Label("RefreshPending", menu, "Refreshing data...").gameObject;
        refreshPending.SetActive(false);
        Image footer = Make("Footer", mainView).AddComponent<Image>();

        // Camera scanner and the overlay of both scanners
        GameObject cameraScanner = Make("CameraScanner", null, false);
        scanner camera = cameraScanner.AddComponent<scanner>();
        camera.ScannerChildView = Make("ScannerChildView", cameraScanner);
        camera.BarcodeScanned = Label("BarcodeScanned", camera.ScannerChildView);
        MakeButton("CameraBackButton", cameraScanner, scannerType.GoBack, "Back");
        GameObject arCamera = Make("ARCamera", null, false);

        // ScanResult is another hidden root, the invalid-barcode view of both scanners. Its
        // StateManager plays through its own AudioSource rather than the shared scan sound, and
        // its Child is ScanResult itself.
        GameObject scanResult = Make("ScanResult", null, false);
        StateManager state = scanResult.AddComponent<StateManager>();
        state.AudioPlayer = scanResult.AddComponent<AudioSource>();
        state.SoundClip = new AudioClip();
        state.Child = scanResult;
        state.scanner = scannerType;
        Label("ScanResultTitle", scanResult, "Invalid barcode");
        TMP_Text invalidBarcode = Label("InvalidBarcode", scanResult);
        state.CountDownText = Label("CountDown", scanResult);

        // ErrorPanel's header is a public field. Its message panel, title, body and close button
        // are non-public, so SetPrivate writes them by name; the close button gets no listener
        // here.
        GameObject errorObject = Make("ErrorPanel", null, false);
        ErrorPanel errorPanel = errorObject.AddComponent<ErrorPanel>();
        GameObject messagePanel = Make("MessagePanel", errorObject);
        errorPanel.panelHeader = Make("ErrorHeader", messagePanel).AddComponent<Image>();
        SetPrivate(errorPanel, "messagePanel", messagePanel);
        SetPrivate(errorPanel, "errorPanelTitle", Label("ErrorTitle", messagePanel));
        SetPrivate(errorPanel, "errorPanelBodyText", Label("ErrorBody", messagePanel));
        SetPrivate(errorPanel, "cornerCloseButton", MakeButton("ErrorCloseButton", messagePanel, null, "Close"));

        // Templates
        GameObject templates = Make("Templates", null, false);
        MyFieldButton fieldTemplate = Entry<MyFieldButton>("FieldTemplate", templates);
        MyTicketButton ticketTemplate = Entry<MyTicketButton>("TicketTemplate", templates);
        // Only the ticket template gets these seven labels and the SymbolBg image; the field
        // template has just the parts Entry adds.
        ticketTemplate.ticketName = Label("TicketName", ticketTemplate.gameObject);
        ticketTemplate.eventName = Label("EventName", ticketTemplate.gameObject);
        ticketTemplate.eventDate = Label("EventDate", ticketTemplate.gameObject);
        ticketTemplate.eventTime = Label("EventTime", ticketTemplate.gameObject);
        ticketTemplate.eventLocation = Label("EventLocation", ticketTemplate.gameObject);
        ticketTemplate.ticketPrice = Label("TicketPrice", ticketTemplate.gameObject);
        ticketTemplate.ticketNumber = Label("TicketNumber", ticketTemplate.gameObject);
        Make("SymbolBg", ticketTemplate.gameObject).AddComponent<Image>();
        // BarcodeCell carries only a value label and a date label, and Stats gets it as its cell
        // prefab.
        BarcodeCellView barcodeCell = Make("BarcodeCell", templates).AddComponent<BarcodeCellView>();
        barcodeCell.ValueText = Label("Value", barcodeCell.gameObject);
        barcodeCell.DateText = Label("Date", barcodeCell.gameObject);

        // Wiring
        auth.DOMAIN = domain;
        // Wiring comes after every object exists because several scripts point at each other:
        // orders point at the search and the AppManager, the search points at the orders, and the
        // camera points at the orders.
        auth.AuthView = authView;
        auth.LoadingView = loadingView;
        auth.ErrorView = errorView;
        auth.TMPInputField = codeInput;
        auth.MainView = mainView;
        // The menu is the Authenticator's DefaultView.
        auth.DefaultView = menu;
        auth.AuthParent = authParent;
        auth.refreshODataButton = refreshButton;
        auth.refreshODataPending = refreshPending;

        scannerType.auth = auth;
        scannerType.MainView = mainView;
        scannerType.CameraScanner = cameraScanner;
        scannerType.ARCamera = arCamera;

        appManager.authenticator = auth;
        appManager.header = header;
        appManager.footer = footer;
        appManager.mainViewSolidBG = solidBG;
        // AppManager's AuthView is the whole login parent, while the Authenticator's AuthView is
        // only the code-entry view inside it.
        appManager.AuthView = authParent;
        appManager.MainView = mainView;
        // These are the seven views the menu switches among; the menu, header, footer and solid
        // background are not in the list.
        appManager.AllViews = new[] { keyboardView, searchView, ordersPanel, loadingDialog, validSelection, invalidSelection, statsView };
        // ConvertAll reads each menu button's Image, which MakeButton always adds, and keeps the
        // menu order.
        appManager.AllButtons = System.Array.ConvertAll(menuButtons, b => b.GetComponent<Image>());
        appManager.FieldTemplate = fieldTemplate.gameObject;
        appManager.TicketDetailsTemplate = ticketTemplate.gameObject;
        appManager.srcfield = search;
        appManager.errorPanel = errorPanel;
        // Starts as an empty list rather than null.
        appManager.ValidFieldID = new List<string>();

        inputScanner.auth = auth;
        inputScanner.LoadingView = loadingDialog;
        // The keyboard scanner shares the ScanResult view and the InvalidBarcode label with the
        // camera scanner.
        inputScanner.InvalidBarcodeView = scanResult;
        inputScanner.ScannerView = keyboardView;
        inputScanner.OrderInfo = orders;
        inputScanner.MainView = mainView;
        inputScanner.ScanSound = sound;
        inputScanner.InvalidBarcode = invalidBarcode;

        search.TicketGroupHeader = orders.TicketGroupHeader;
        search.LoadingDialog = loadingDialog;
        search.ValidSelection = validSelection;
        search.InvalidSelection = invalidSelection;
        // The search gets the OrderInfo component and the field template's MyFieldButton, while
        // the orders get the templates' GameObjects.
        search.OrdersPanel = orders;
        search.CellViewPrefab = fieldTemplate;

        orders.ScannerType = scannerType;
        orders.LoadingDialog = loadingDialog;
        orders.ValidSelection = validSelection;
        orders.InvalidSelection = invalidSelection;
        orders.FieldTemplate = fieldTemplate.gameObject;
        orders.TicketTemplate = ticketTemplate.gameObject;
        orders.SearchByField = search;
        orders.appManager = appManager;

        stats.CellViewPrefab = barcodeCell;

        camera.auth = auth;
        camera.InvalidBarcode = invalidBarcode;
        camera.ScanSound = sound;
        camera.InvalidBarcodeView = scanResult;
        camera.ScannerView = cameraScanner;
        camera.DOMAIN = domain;
        // fromScanner and OrdersView are the same orders, once as the OrderInfo and once as its
        // GameObject.
        camera.fromScanner = orders;
        camera.OrdersView = ordersPanel;
        camera.MainView = mainView;
    }
}
