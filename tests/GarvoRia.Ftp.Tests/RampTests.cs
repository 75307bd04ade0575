/*
 * Checks the ramp plan (a 360 s warm-up counted as minute 0, then one-minute steps up to 2340 s),
 * the watts of each protocol's steps, and Best1Min's best average over 60 whole seconds.
 */
using Xunit;

namespace GarvoRia.Ftp {

public sealed class RampTests {
    [Fact]
    public void PlanGivesEachMinuteItsStep() {
        Assert.Equal(2340, FtpTest.TotalSec);
        // t = 425 s is minute 2, so it falls in step 1, 5 s after that step starts.
        Assert.Equal(120, FtpTest.StepW(FtpProtocol.Full, FtpTest.MinuteAt(425) - 1));
        Assert.Equal(65, FtpTest.StepW(FtpProtocol.Lite, FtpTest.MinuteAt(425) - 1));
        Assert.Equal(5, FtpTest.SinceStepChange(425));
    }

    [Theory]
    [InlineData(FtpProtocol.Full, -1, 100)]
    [InlineData(FtpProtocol.Full, 33, 740)]
    [InlineData(FtpProtocol.Lite, 33, 530)]
    public void StepWattsClampTheStep(FtpProtocol p, int k, int w) => Assert.Equal(w, FtpTest.StepW(p, k));

    [Theory]
    [InlineData(359.9, 0, 359.9)]
    [InlineData(360, 1, 0)]
    [InlineData(419.5, 1, 59.5)]
    [InlineData(420, 2, 0)]
    [InlineData(5000, 33, 20)]
    public void MinuteAndStepTimeFollowTheClock(double t, int minute, double since) {
        Assert.Equal(minute, FtpTest.MinuteAt(t));
        Assert.Equal(since, FtpTest.SinceStepChange(t), 6);
    }

    [Fact]
    public void BestMinuteGivesFtp() {
        var b = new Best1Min();
        // 2 Hz samples, each second averaging 100 W, then 281 W for a minute, then 100 W again.
        for (var i = 0; i <= 240; i++) {
            var t = i / 2d;
            var w = t >= 30 && t < 90 ? 281 : 100;
            b.AddSample(t, w + (i % 2 == 0 ? -10 : 10));
        }
        Assert.Equal(281, b.Best, 6);
        Assert.Equal(211, FtpTest.FtpFromBest(b.Best));
    }

    [Fact]
    public void BestWaitsForSixtyWholeSeconds() {
        var b = new Best1Min();
        for (var t = 0; t < 60; t++) b.AddSample(t, 200);
        Assert.Equal(0, b.Best);
        // The second at t = 59 closes only when a later sample arrives, and the 1000 W sample is
        // not part of the minute.
        b.AddSample(60, 1000);
        Assert.Equal(200, b.Best);
    }

    [Fact]
    public void NegativePowerCountsAsZero() {
        var b = new Best1Min();
        for (var t = 0; t <= 60; t++) b.AddSample(t, t < 30 ? -200 : 200);
        // 30 s at 0 W and 30 s at 200 W average 100 W.
        Assert.Equal(100, b.Best);
    }
}
}
