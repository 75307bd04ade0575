/*
 * Drives FtpDetector once a second through Ride and pins its phases: four consecutive low ticks
 * warn, refusal latches until Reset, the first seconds of a step are forgiven, and a pause keeps
 * or escalates the phase depending on its reason.
 */
using Xunit;

namespace GarvoRia.Ftp {

public sealed class DetectorTests {
    // Ticks once a second from t0 to t1 (by default at a 200 W target, threshold 150 W) on a step
    // that began at stepAt; returns the last phase.
    static FtpPhase Ride(FtpDetector d, int t0, int t1, double w, double cad = 90, double target = 200, int stepAt = 0) {
        for (var t = t0; t <= t1; t++) d.Tick(t, w, cad, false, null, target, t - stepAt);
        return d.Phase;
    }

    [Fact]
    public void LowPowerWarnsThenRefusesUntilReset() {
        var d = new FtpDetector();
        // Power is low from t = 10: three ticks stay Ok, the fourth (t = 13) warns, and t = 18
        // refuses.
        Assert.Equal(FtpPhase.Ok, Ride(d, 10, 12, 100));
        Assert.Equal(FtpPhase.Warning, Ride(d, 13, 17, 100));
        Assert.Equal(FtpPhase.Refusal, Ride(d, 18, 18, 100));
        Assert.Equal(FtpPhase.Refusal, Ride(d, 19, 30, 300));
        d.Reset();
        Assert.Equal(FtpPhase.Ok, d.Phase);
    }

    [Theory]
    [InlineData(300, 249, FtpPhase.Warning)]
    [InlineData(300, 250, FtpPhase.Ok)]
    [InlineData(100, 74, FtpPhase.Warning)]
    [InlineData(100, 75, FtpPhase.Ok)]
    public void ThresholdIsTheHigherOfFractionAndGap(double target, double w, FtpPhase phase) =>
        Assert.Equal(phase, Ride(new FtpDetector(), 10, 13, w, target: target));

    [Fact]
    public void GraceClearsTimersAndWarning() {
        var d = new FtpDetector();
        // Seconds 0–4 of a step are grace, so even 0 W stays Ok; counting starts at 5 and warns at
        // t = 8.
        Assert.Equal(FtpPhase.Ok, Ride(d, 0, 4, 0));
        Assert.Equal(FtpPhase.Warning, Ride(d, 5, 8, 100));
        // Entering a new step's grace drops the Warning, and low power warns again on its fourth
        // tick after grace, at t = 68.
        Assert.Equal(FtpPhase.Ok, Ride(d, 60, 64, 100, stepAt: 60));
        Assert.Equal(FtpPhase.Ok, Ride(d, 65, 67, 100, stepAt: 60));
        Assert.Equal(FtpPhase.Warning, Ride(d, 68, 68, 100, stepAt: 60));
    }

    [Theory]
    [InlineData("signal", FtpPhase.Warning)]
    [InlineData("low_power", FtpPhase.Refusal)]
    public void PauseFreezesOrRefuses(string reason, FtpPhase phase) {
        var d = new FtpDetector();
        Ride(d, 10, 13, 100);
        // Power that would recover in 2 s.
        for (var t = 20; t <= 22; t++) d.Tick(t, 300, 90, true, reason, 200, t);
        Assert.Equal(phase, d.Phase);
    }

    [Fact]
    public void CadenceCountsOnlyAfterTheSensorSpoke() {
        var d = new FtpDetector();
        // Zero cadence is ignored until the sensor has reported a nonzero value.
        Assert.Equal(FtpPhase.Ok, Ride(d, 10, 20, 300, cad: 0));
        Ride(d, 21, 21, 300, cad: 49);
        Assert.Equal(FtpPhase.Warning, Ride(d, 22, 24, 300, cad: 0));
    }

    [Theory]
    [InlineData(60, 180, FtpPhase.Ok)]
    [InlineData(59, 180, FtpPhase.Warning)]
    [InlineData(60, 179, FtpPhase.Warning)]
    public void RecoveryNeedsCadenceAndPowerForTwoSeconds(double cad, double w, FtpPhase phase) {
        var d = new FtpDetector();
        Ride(d, 10, 13, 100);
        Assert.Equal(FtpPhase.Warning, Ride(d, 14, 15, w, cad));
        // At a 200 W target, recovery needs 180 W and 60 rpm, which is above the 150 W threshold;
        // ticks 14 and 15 still warn, and tick 16 clears.
        Assert.Equal(phase, Ride(d, 16, 16, w, cad));
    }
}
}
