/*
 * Checks four engine wrappers on their own. Settings must return each assigned value, including
 * non-ASCII text. A license must refuse a serial and stay expired. An i18n object must work again
 * after an earlier instance was disposed. An invitation link must be split into target and server
 * URL, and other link forms must be refused.
 */
using System;
using Daldevel.Wayk.Native;
using Daldevel.Wayk.Net;
using Xunit;

public class EngineTests
{
    /// <summary>
    /// Reads every property back after the initializer. The unsigned literals 4489u and 3u match
    /// the uint types of TargetPort and LoggingLevel.
    /// </summary>
    [Fact]
    public void SettingsKeepEachValue()
    {
        var settings = new NowSettings
        {
            TargetPort = 4489,
            TargetHostname = "host.example.com",
            TargetID = "123456789",
            TargetUsername = "ünïcode",
            TargetPassword = "secret",
            QualityMode = NowQualityMode.High,
            LoggingLevel = 3,
            DisableWallpaper = true,
            DisableFullWindowDrag = true,
            DisableMenuAnimation = true,
            LoginSessionType = NowLoginSessionType.Remote,
        };

        Assert.Equal(4489u, settings.TargetPort);
        Assert.Equal("host.example.com", settings.TargetHostname);
        Assert.Equal("123456789", settings.TargetID);
        Assert.Equal("ünïcode", settings.TargetUsername);
        Assert.Equal("secret", settings.TargetPassword);
        Assert.Equal(NowQualityMode.High, settings.QualityMode);
        Assert.Equal(3u, settings.LoggingLevel);
        Assert.True(settings.DisableWallpaper);
        Assert.True(settings.DisableFullWindowDrag);
        Assert.True(settings.DisableMenuAnimation);
        Assert.Equal(NowLoginSessionType.Remote, settings.LoginSessionType);
        // Called directly rather than through using, so a failing assert skips it.
        settings.Dispose();
    }

    [Fact]
    public void LicenseRefusesSerialsAndStaysExpired()
    {
        using (var license = new NowLicense())
        {
            // Parse returns false for this serial and leaves the license empty and expired.
            Assert.False(license.Parse("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY"));
            Assert.Equal(0, license.Count);
            Assert.True(license.IsExpired);
            // With no expiration date, the out value must be left at default.
            Assert.False(license.TryGetExpirationDate(out DateTime date));
            Assert.Equal(default, date);
        }
    }

    /// <summary>
    /// Disposing the first instance must not stop a second one from getting a native context.
    /// </summary>
    [Fact]
    public void I18nIsMadeAgainAfterDispose()
    {
        var first = new NowI18n();
        Assert.NotEqual(IntPtr.Zero, first.Context);
        first.Dispose();

        using (var second = new NowI18n())
        {
            Assert.NotEqual(IntPtr.Zero, second.Context);
            // The test expects converting the context back to NowObject to return this same
            // managed instance.
            Assert.Same(second, (NowObject)second.Context);
        }
    }

    [Fact]
    public void InvitationSplitsLinkAndRefusesOtherForms()
    {
        using (var invitation = new NowInvitation())
        {
            // CreateInvitation returns the invitation's own context. The target ID and the den URL
            // are then read as UTF-8 from the host and query parts of the link.
            Assert.Equal(invitation.Context, invitation.CreateInvitation("wayk://123456789?den=wss://den.example.com"));
            Assert.Equal("123456789", WaykMarshaller.GetUtf8String(invitation.GetTargetID()));
            Assert.Equal("wss://den.example.com", WaykMarshaller.GetUtf8String(invitation.GetDenUrl()));

            Assert.Equal(NowExports.TIE_TRUE, invitation.OpenLink("wayk://42?den=wss://den.example.com"));
            Assert.Equal(NowExports.TIE_FALSE, invitation.OpenLink("https://example.com/123456789"));
        }
    }
}
