using System;
using System.Net;
using Xunit;

public class LicenceTests
{
    [Fact]
    public void WithNoLicenceTheProductIsUnregisteredAndExpired()
    {
        // The fresh folder holds no licence data. Every licence field falls to its default: zero,
        // null, or DateTime.MaxValue for the dates.
        TestServer server = new TestServer();
        using (ConnectionManager manager = server.Connect())
        using (LogReader report = ComponentFactory.CreateLoader(manager))
        {
            Assert.False(report.IsRegistered);
            Assert.True(report.IsExpired);
            Assert.Equal(0, report.DaysRemaining);
            Assert.Equal(0, report.EditionCode);
            Assert.Null(report.UserName);
            Assert.Null(report.Organization);
            Assert.Equal(DateTime.MaxValue, report.ExpirationDate);
            Assert.Equal(DateTime.MaxValue, report.MaintenanceDate);
            Assert.Equal("SelsaRen Recover", report.ProductName);
            Assert.Equal("2008", report.ProductYear);
            Assert.Equal(300100681, report.ProductId);
        }
    }

    [Fact]
    public void TheLicenceServerRefusesActivation()
    {
        // DefaultWebProxy is process-wide. It is restored in finally so that requests from other
        // tests do not keep going to the local LicenceServer.
        IWebProxy before = WebRequest.DefaultWebProxy;
        using (LicenceServer licence = new LicenceServer())
        {
            WebRequest.DefaultWebProxy = new WebProxy(licence.Address);
            try
            {
                string answer = new ActivationResponse(300100681, "UNLOCK-1", "HW 2", "2008").ToString();

                // A refusal comes back as an empty activation code plus the server's reason code
                // and reason.
                Assert.Contains("activationCode = [];", answer);
                Assert.Contains("reasonCode = " + LicenceServer.ReasonCode + ";", answer);
                Assert.Contains("reason = " + LicenceServer.Reason + ";", answer);
            }
            finally
            {
                WebRequest.DefaultWebProxy = before;
            }
        }
    }
}
