using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules and error paths that the jobs rest on.</summary>
public class RuleTests : AppTest
{
    [Fact]
    public void ValidCodeUsesOnlyThePartBeforeTheFirstTilde()
    {
        Login("123456");
        Authenticator auth = AppManager.Instance.authenticator;
        // Only the text before the first tilde is checked: "100000000001~IMG~2" passes as
        // 100000000001, while "IMG~100000000001" is checked as IMG and fails.
        Assert.True(auth.ValidCode("100000000001~IMG~2"));
        Assert.False(auth.ValidCode("IMG~100000000001"));
    }

    [Fact]
    public void BrandingFallsBackAndKeepsOrHidesTheBackground()
    {
        Login("123456");
        Do("click LogoutButton");
        Login("654321");
        string screen = Engine.Execute("screen");
        // Code 654321 gets the fallback header colour but keeps the background, while code 111111
        // hides SolidBG entirely.
        Assert.Contains("Header #37436C", screen);
        Assert.Contains("SolidBG #F1F5F9", screen);
        Do("click LogoutButton");
        Login("111111");
        Assert.False(Shown("SolidBG"));
    }

    [Fact]
    public void NoActiveFieldShowsTheErrorPanelInsteadOfARequest()
    {
        Login("111111");
        Assert.Empty(AppManager.Instance.ValidFieldID);
        Do("click ScanButton", "camera " + CameraFrame("300000000001"));
        Until(() => Shown("ErrorPanel"));
        Assert.Contains("MessagePanel rotated (0, 0, -90)", Engine.Execute("screen"));
        Assert.Empty(JsonUtility.FromJson<StatsData>(Post("/api/scanner/stats", "AppID=111111")).stats);
    }

    [Fact]
    public void FailedEntriesAreOfferedAgainForRetry()
    {
        Login("123456");
        // Tracking 100000000001 beforehand makes its validation in the order list fail.
        Post("/api/scanner/track", "AppID=123456&barcode=100000000001");
        OpenValues("NAME", "Ada Lovelace");
        Do("click Ada Lovelace");
        Until(() => Shown("100000000002"));
        Do("click ValidateAllButton");
        Until(() => !Shown("100000000002") && Engine.Find("ValidateAllButton").GetComponent<Button>().interactable, 4);
        MyFieldButton failed = Engine.Find("100000000001").GetComponent<MyFieldButton>();
        // The failed entry stays in the list, selected again and with its fail image hidden, and
        // it is still listed 1.5 seconds later.
        Assert.True(failed.FieldToggle.gameObject.activeSelf && failed.FieldToggle.isOn);
        Assert.False(failed.ValidationFailImage.activeSelf);
        Engine.RunFor(1.5f);
        Assert.True(Shown("100000000001"));
    }

    [Fact]
    public void ARawValueThatMapsToNoFieldShowsTheInvalidDialog()
    {
        Login("123456");
        OrderInfo orders = AppManager.Instance.srcfield.OrdersPanel;
        orders.gameObject.SetActive(true);
        // Only "nobody", the part before the tilde, is shown as the invalid value.
        orders.FetchBarcodeOrderInfo("nobody~x");
        Until(() => Shown("InvalidSelection"));
        Assert.Equal("nobody", Text("InvalidValue"));
    }
}
