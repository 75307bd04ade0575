using System;
using System.Collections.Generic;

namespace GarvoRia.Ftp {

/// <summary>
/// Параметры ступенчатого теста FTP: 6 мин разминка + 33 шага по 1 мин (+20 Вт/мин)
/// + 2 мин заминка. По «лучшей минуте» — FTP = round(0.75 × best1Min).
/// </summary>
public static class FtpTest {
    public const int WarmupSec = 360;   // 6 мин разминки
    public const int StepSec = 60;
    public const int NSteps = 33;
    public const int CooldownSec = 120;
    public const int CooldownW = 75;
    public const int MinValidMinutes = 3; // порог валидности: 3 минуты и больше

    // Полный протокол: шаг 1 = 100 Вт, дальше +20 Вт/мин, разминка с 60 Вт.
    // Lite: старт 50 Вт, +15 Вт/мин, разминка с 30 Вт.
    public static int StartW(FtpProtocol p) => p == FtpProtocol.Lite ? 50 : 100;
    public static int IncW(FtpProtocol p) => p == FtpProtocol.Lite ? 15 : 20;
    public static int WarmupFromW(FtpProtocol p) => p == FtpProtocol.Lite ? 30 : 60;

    /// <summary>
    /// Clamps k into 0..NSteps-1, so Full gives step watts 100..740 and Lite gives 50..530; an
    /// out-of-range step repeats an end value.
    /// </summary>
    public static int StepW(FtpProtocol p, int k) {
        if (k < 0) k = 0;
        if (k >= NSteps) k = NSteps - 1;
        return StartW(p) + IncW(p) * k;
    }

    /// <summary>
    /// Warmup plus steps only: 360 + 33 × 60 = 2340 s. CooldownSec is not included.
    /// </summary>
    public static int TotalSec => WarmupSec + NSteps * StepSec; // 2340 с

    /// <summary>Номер минуты [0..33]: 0=разминка, 1..33=рабочие шаги.</summary>
    public static int MinuteAt(double t) {
        if (t < WarmupSec) return 0;
        // Each minute after warmup is one step: t = 425 gives (425 − 360) / 60 = 1, plus 1, so
        // minute 2. Past the last step it holds at 33.
        var m = (int)((t - WarmupSec) / StepSec) + 1;
        return m <= NSteps ? m : NSteps;
    }

    /// <summary>Секунд с начала текущего шага (разминка считается одним шагом).</summary>
    public static double SinceStepChange(double t) {
        if (t < WarmupSec) return t;
        // Counts from zero again at each minute after warmup. The detector's grace period depends
        // on this.
        return (t - WarmupSec) % StepSec;
    }

    /// <summary>
    /// Example: best1Min 281 W gives 0.75 × 281 = 210.75, which rounds to FTP 211.
    /// </summary>
    public static int FtpFromBest(double best1MinW) => (int)Math.Round(0.75d * best1MinW, MidpointRounding.AwayFromZero);
}

/// <summary>
/// Лучшая 1-мин средняя мощность: 1-Гц бакеты (среднее за секунду),
/// окно 60 с, best = максимум среднего по полным окнам. Один тест = один инстанс.
/// </summary>
public sealed class Best1Min {
    readonly Queue<double> window = new Queue<double>(64);
    double windowSum;
    double secSum;
    int secCount;
    long curSec = long.MinValue;

    /// <summary>Лучший 1-мин за тест (Вт).</summary>
    public double Best { get; private set; }
    public int FullWindows { get; private set; }

    /// <summary>
    /// A second's bucket is pushed only when a sample from a later second arrives. The last partial
    /// second is never counted. Negative power is counted as 0.
    /// </summary>
    public void AddSample(double t, double powerW) {
        var sec = (long)Math.Floor(t);
        if (sec != curSec) {
            // Skips the sentinel at start-up, so no empty bucket is pushed before the first real
            // second.
            if (curSec != long.MinValue && secCount > 0) PushBucket(secSum / secCount);
            curSec = sec;
            secSum = 0;
            secCount = 0;
        }
        secSum += Math.Max(0, powerW);
        secCount++;
    }

    void PushBucket(double mean) {
        window.Enqueue(mean);
        windowSum += mean;
        // Holds at most 60 one-second means. After the window first fills, every new second counts
        // as one more full window.
        if (window.Count > 60) windowSum -= window.Dequeue();
        if (window.Count == 60) {
            FullWindows++;
            var avg = windowSum / 60d;
            // Best stays at 0 until 60 seconds have been bucketed.
            if (avg > Best) Best = avg;
        }
    }
}
}
