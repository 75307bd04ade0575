/*
 * Checks the 20-minute plan (a 1200 s test window from 1260 s to 2460 s, then 300 s of cool-down),
 * its rounding helpers, and WindowAvg. WindowAvg counts whole seconds in a window that includes
 * its start and excludes its end.
 */
using Xunit;

namespace GarvoRia.Ftp {

public sealed class TwentyMinTests {
    [Fact]
    public void PlanPlacesTheTestWindow() {
        Assert.Equal(1260, FtpTest20.TestStartSec);
        Assert.Equal(2460, FtpTest20.TestEndSec);
        Assert.Equal(2760, FtpTest20.TotalSec);
        Assert.Equal(300, FtpTest20.CooldownSec);
    }

    [Theory]
    [InlineData(49.9, 150)]
    [InlineData(50, 50)]
    [InlineData(250.5, 251)]
    public void BaseFtpFallsBackUnderFifty(double profile, int ftp) => Assert.Equal(ftp, FtpTest20.BaseFtp(profile));

    [Fact]
    public void WattsRoundAwayFromZero() => Assert.Equal(123, FtpTest20.Watts(245, 0.5));

    [Fact]
    public void WindowAverageGivesFtp() {
        var a = new WindowAvg(FtpTest20.TestStartSec, FtpTest20.TestEndSec);
        for (var t = 0; t < FtpTest20.TotalSec; t++) a.AddSample(t, 250);
        a.Close();
        Assert.Equal(1200, a.Seconds);
        Assert.True(a.Complete);
        // 238 is 0.95 × 250 = 237.5 rounded up.
        Assert.Equal(238, FtpTest20.FtpFromAvg(a.Avg));
    }

    [Fact]
    public void SamplesOutsideTheWindowAreLeftOut() {
        var a = new WindowAvg(10, 20);
        a.AddSample(9.5, 1000);
        for (var t = 10; t < 20; t++) a.AddSample(t, 200);
        // t = 20 equals the end and is left out.
        a.AddSample(20, 1000);
        a.Close();
        Assert.Equal(10, a.Seconds);
        Assert.Equal(200, a.Avg, 6);
    }

    [Fact]
    public void CloseCountsTheLastSecond() {
        var a = new WindowAvg(0, 10);
        for (var t = 0; t < 3; t++) a.AddSample(t, 100);
        // Second 2 stays open until Close.
        Assert.Equal(2, a.Seconds);
        a.Close();
        Assert.Equal(3, a.Seconds);
    }

    [Theory]
    [InlineData(2, true)]
    [InlineData(3, false)]
    public void CompleteAllowsTwoMissingSeconds(int missing, bool complete) {
        var a = new WindowAvg(0, 100);
        // 98 of 100 seconds counts as complete; 97 does not.
        for (var t = missing; t < 100; t++) a.AddSample(t, 100);
        a.Close();
        Assert.Equal(complete, a.Complete);
    }
}
}
