using System;

namespace GarvoRia.Ftp {

public enum FtpPhase { Ok, Warning, Refusal }

/// <summary>
/// Детектор отказа: каденс &lt; 50 rpm (если датчик каденса уже давал данные) ИЛИ 3-с мощность
/// &lt; max(0.75 × цель, цель − 50 Вт); 3 с → предупреждение, 8 с → отказ (окончателен).
/// Восстановление: каденс ≥ 60 rpm (если датчик есть) и мощность ≥ 0.9 × цель в течение 2 с.
/// Первые 5 с после смены шага не оцениваются; пауза по сигналу пропускается, пауза по низкой мощности — отказ.
/// </summary>
public sealed class FtpDetector {
    public FtpPhase Phase { get; private set; } = FtpPhase.Ok;

    public const double CadBad = 50d;      // пороги каденса
    public const double CadRecover = 60d;
    public const double PowerFrac = 0.75d;
    public const double PowerAbsGap = 50d;
    public const double RecoverFrac = 0.90d;
    public const double WarnAfterSec = 3d;
    public const double RefuseAfterSec = 8d;
    public const double RecoverAfterSec = 2d;
    public const double GraceSec = 5d;

    double badSince = -1, goodSince = -1;
    bool sawCadence = false;

    public FtpPhase Tick(double t, double power3s, double cadence, bool paused, string pauseReason, double targetW, double sinceStepChange) {
        // Once in Refusal, no later tick can change the phase. Only Reset clears it.
        if (Phase == FtpPhase.Refusal) return Phase;  // защёлка: отказ окончателен
        // A pause for signal loss freezes the state, including the timers, so bad time does not
        // build up while paused.
        if (paused && pauseReason == "signal") return Phase;
        if (paused && pauseReason == "low_power") { Phase = FtpPhase.Refusal; return Phase; }
        // Cadence is judged only after the sensor has once reported a positive value. A rider
        // without a sensor is judged on power alone.
        if (cadence > 0) sawCadence = true;
        // In the first 5 s of a step the timers are cleared and a Warning drops to Ok, so a jump
        // in target is not counted as failure.
        if (sinceStepChange < GraceSec) { badSince = -1; goodSince = -1; if (Phase == FtpPhase.Warning) Phase = FtpPhase.Ok; return Phase; }
        var badCad = sawCadence && cadence >= 0 && cadence < CadBad;   // каденс=0 или датчик < 50 rpm
        // Example: at a 300 W target the threshold is max(225, 250) = 250 W. At 100 W it is
        // max(75, 50) = 75 W.
        var badPower = power3s < Math.Max(PowerFrac * targetW, targetW - PowerAbsGap);
        if (badCad || badPower) {
            goodSince = -1;
            if (badSince < 0) badSince = t;
            var badAge = t - badSince;
            // Phase follows the continuous bad time: Warning from 3 s, Refusal from 8 s.
            Phase = badAge >= RefuseAfterSec ? FtpPhase.Refusal : badAge >= WarnAfterSec ? FtpPhase.Warning : FtpPhase.Ok;
        } else if ((!sawCadence || cadence >= CadRecover) && power3s >= RecoverFrac * targetW) {
            if (goodSince < 0) goodSince = t;
            if (t - goodSince >= RecoverAfterSec) { badSince = -1; Phase = FtpPhase.Ok; }
        } else {
            goodSince = -1;
        }
        return Phase;
    }

    public void Reset() { sawCadence = false; badSince = goodSince = -1; Phase = FtpPhase.Ok; }
}
}
