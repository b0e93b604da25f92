using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job of the app, driven from the player's console.</summary>
public class JobTests : AppTest
{
    [Fact]
    public void LogsInWithTheSixDigitCode()
    {
        // A five-digit code starts no request: 0.2 seconds later the auth view is still up and no
        // loading view has appeared.
        Do("click CodeInput", "type 12345", "click LoginButton");
        Engine.RunFor(0.2f);
        Assert.True(Shown("AuthView") && !Shown("LoadingView"));
        Do("type 9", "click LoginButton");
        Until(() => Shown("ErrorView"));
        Assert.Equal("", PlayerPrefs.GetString("AppID"));
        Do("click TryAgainButton");
        // The field is emptied directly because Login types into it, and the typed code would
        // otherwise follow the rejected one.
        Engine.Find("CodeInput").GetComponent<TMP_InputField>().text = "";
        Login("123456");
        Assert.False(Shown("AuthParent"));
        Assert.Equal("123456", PlayerPrefs.GetString("AppID"));
    }

    [Fact]
    public void LogsInByItselfFromTheStoredCode()
    {
        // A stored code alone is enough: with no input, the running app reaches the menu and the
        // login parent is gone.
        PlayerPrefs.SetString("AppID", "654321");
        Until(() => Shown("Menu"));
        Assert.False(Shown("AuthParent"));
    }

    [Fact]
    public void BrandsTheAppAtLogin()
    {
        Login("123456");
        string screen = Engine.Execute("screen");
        // The screen dump lists objects with their colours, so each expected name and colour pair
        // is checked as a substring.
        foreach (string line in new[] { "Header #1E3A8A", "Footer #0F172A", "SolidBG #F1F5F9", "ScanButton #F59E0B", "LogoutButton #F59E0B" })
            Assert.Contains(line, screen);
        Assert.Equal(new[] { "BARCODE" }, AppManager.Instance.ValidFieldID);
        // Passing true includes inactive children, so the template's SymbolBg is found even though
        // the template is not shown.
        Image symbol = AppManager.Instance.TicketDetailsTemplate.GetComponentsInChildren<Image>(true).Single(i => i.name == "SymbolBg");
        Assert.Equal(AppManager.Instance.AllButtons[0].color, symbol.color);
        Do("click SearchButton");
        Until(() => Shown("BARCODE"));
        Assert.Contains("Accent #F59E0B", Engine.Execute("screen"));
    }

    [Fact]
    public void LogsOut()
    {
        Login("123456");
        Do("click KeyboardButton", "click LogoutButton");
        Assert.True(Shown("AuthView"));
        Assert.False(Shown("MainView"));
        // Every view in AllViews must be inactive after logout, not just the main view.
        Assert.All(AppManager.Instance.AllViews, view => Assert.False(view.activeSelf));
        Assert.Equal("", PlayerPrefs.GetString("AppID"));
    }

    [Fact]
    public void ScansWithAHardwareScanner()
    {
        Login("123456");
        // Two digits, then an emptied scan field, must start no lookup: 3.5 seconds later neither
        // a result nor a loading dialog shows.
        Do("click KeyboardButton", "type 12");
        Engine.Find("ScanInput").GetComponent<TMP_InputField>().text = "";
        Engine.RunFor(3.5f);
        Assert.False(Shown("ScanResult") || Shown("LoadingDialog"));
        Do("type 100000000003");
        Until(() => Shown("100000000003"));
        // After a valid scan the app returns to the camera scanner within 6 seconds without any
        // input.
        Until(() => Shown("CameraScanner"), 6);
        Do("click CameraBackButton", "click KeyboardButton", "type 7");
        Until(() => Shown("ScanResult"));
        Assert.Equal("7", Text("InvalidBarcode"));
        stat[] stats = JsonUtility.FromJson<StatsData>(Post("/api/scanner/stats", "AppID=123456")).stats;
        Assert.Equal(new[] { "100000000003 True", "7 False" }, stats.Select(s => s.value + " " + s.valid));
    }

    [Fact]
    public void ScansWithTheCamera()
    {
        Login("123456");
        // The camera command feeds the app a PPM frame that CameraFrame draws as a Code 128
        // barcode.
        Do("click ScanButton", "camera " + CameraFrame("100000000002"));
        Until(() => Shown("100000000002"));
        Assert.Equal("100000000002", Text("TicketGroupHeader"));
        // The 777 frame is set before the scan button is clicked, so the scanner has it as soon as
        // it opens.
        Do("camera " + CameraFrame("777"), "click ScanButton");
        Until(() => Shown("ScanResult"));
        Assert.Equal("777", Text("InvalidBarcode"));
        // After the camera command runs with no frame, the test waits up to 4 seconds for the
        // scanner to be back with the overlay gone.
        Do("camera");
        Until(() => Shown("CameraScanner") && !Shown("ScanResult"), 4);
    }

    [Fact]
    public void ValidatesTheSelectedEntriesOfAnOrderList()
    {
        Login("123456");
        OpenValues("NAME", "Ada Lovelace");
        Do("click Ada Lovelace");
        Until(() => Shown("100000000002"));
        Assert.True(Engine.Find("100000000001").GetComponentInChildren<Toggle>().isOn);
        // The second toggle is pressed after ValidateAllButton; 100000000002 still ends up
        // unselected and the button is disabled. Only 100000000001 is validated, and the app then
        // returns to the value list.
        Do("toggle 100000000002", "click ValidateAllButton", "toggle 100000000002");
        Assert.False(Engine.Find("100000000002").GetComponentInChildren<Toggle>().isOn);
        Assert.False(Engine.Find("ValidateAllButton").GetComponent<Button>().interactable);
        Until(() => !Shown("100000000001") && Shown("100000000002"));
        Until(() => Shown("Alan Turing"), 3);
        stat[] stats = JsonUtility.FromJson<StatsData>(Post("/api/scanner/stats", "AppID=123456")).stats;
        Assert.Equal(new[] { "100000000001 True" }, stats.Select(s => s.value + " " + s.valid));
    }

    [Fact]
    public void ShowsAndValidatesASalesOrder()
    {
        Login("654321");
        OpenValues("BARCODE", "200000000003");
        Do("click 200000000003");
        Until(() => Shown("SalesOrderDetails"));
        // The five order fields are read in this order and joined with spaces, so one string
        // checks them all.
        Assert.Equal("6002 Linus Pauling linus@example.org 2027-04-03 10.00",
            string.Join(" ", new[] { "OrderNumber", "OrderName", "OrderEmail", "OrderDate", "OrderTotal" }.Select(Text)));
        Assert.Equal("Summer Fair", Text("EventName"));
        Do("click ValidateSalesOrderButton");
        Until(() => Shown("200000000001"), 4);
        Assert.Contains("\"valid\":\"false\"", Post("/api/scanner/track", "AppID=654321&barcode=200000000003"));
    }

    [Fact]
    public void SearchesByField()
    {
        Login("123456");
        Do("click SearchButton");
        Until(() => Shown("EVENTNAME"));
        // The field filter ignores case: "aM" keeps NAME and EVENTNAME and hides BARCODE.
        Do("click SearchInput", "type aM");
        Assert.True(Shown("NAME") && Shown("EVENTNAME") && !Shown("BARCODE"));
        Do("click CancelSearchButton");
        Assert.True(Shown("BARCODE") && Shown("ORDERNUMBER"));
        Do("click NAME");
        Until(() => Shown("Alan Turing"));
        // The value list is filtered the same way, so "ADA" hides Alan Turing.
        Do("click SearchInput", "type ADA");
        Assert.False(Shown("Alan Turing"));
        Do("click Ada Lovelace");
        Until(() => Shown("100000000002"));
        Do("click BackButton");
        Until(() => Shown("Alan Turing"));
        Do("click FieldsButton");
        Until(() => Shown("BARCODE"));
    }

    [Fact]
    public void ValidatesOneValue()
    {
        Login("123456");
        OpenValues("EVENTNAME", "Jazz Night");
        // The test sends ValidateFieldSelection to SearchView with a value argument. A listed
        // value leads to the valid view, while the text "SearchInput" leads to the invalid one.
        Do("send SearchView ValidateFieldSelection Jazz Night");
        Until(() => Shown("ValidSelection"));
        Do("click ValidBackButton", "send SearchView ValidateFieldSelection SearchInput");
        Until(() => Shown("InvalidSelection"));
    }

    [Fact]
    public void ShowsTheScanStats()
    {
        Login("123456");
        Post("/api/scanner/track", "AppID=123456&barcode=100000000004");
        Post("/api/scanner/track", "AppID=123456&barcode=nope");
        Do("click StatsButton");
        Until(() => Shown("Barcode - nope"));
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), Text("Today"));
        Assert.Equal("Valid Scans | 1", Text("ValidScans"));
        Assert.Equal("Invalid Scans | 1", Text("InvalidScans"));
        Assert.Equal("Valid - 100000000004", Engine.Find("Barcode - 100000000004").GetComponentInChildren<TMP_Text>().text);
    }

    [Fact]
    public void RefreshesTheServerData()
    {
        Login("123456");
        Authenticator auth = AppManager.Instance.authenticator;
        Assert.False(auth.ValidCode("100000000009"));
        File.WriteAllText(dataFile, File.ReadAllText(dataFile).Replace("100000000004", "100000000009"));
        Do("click RefreshButton");
        // The pending indicator replaces the refresh button at once, before any server reply.
        Assert.True(Shown("RefreshPending") && !Shown("RefreshButton"));
        Until(() => Shown("RefreshButton") && !Shown("RefreshPending") && auth.ValidCode("100000000009"), 15);
    }

    [Fact]
    public void ShowsAndClosesTheErrorPanel()
    {
        Login("111111");
        OpenValues("NAME", "Marie Curie");
        Do("click Marie Curie");
        // Code 111111 has no active barcode fields, so the error panel shows within the click's
        // own frame, with no wait.
        Assert.Equal("No Barcode Fields Setup", Text("ErrorTitle"));
        Assert.Contains("not setup any active barcode validation fields", Text("ErrorBody"));
        Do("click ErrorCloseButton");
        Assert.False(Shown("ErrorPanel"));
    }

    [Fact]
    public void CountsDownTheOverlayAndLeavesTheScanner()
    {
        Login("123456");
        Do("click KeyboardButton", "type 7");
        Until(() => Shown("ScanResult"));
        // The invalid-scan overlay counts down from 2 to 1 and then gives way to the camera
        // scanner.
        Assert.Equal("2", Text("CountDown"));
        Until(() => Shown("ScanResult") && Text("CountDown") == "1");
        Until(() => Shown("CameraScanner") && !Shown("ScanResult"));
        Do("click CameraBackButton");
        Assert.True(Shown("Menu") && !Shown("CameraScanner"));
    }
}
