using System;

namespace GarvoRia.Ftp {

/// <summary>
/// 20-мин FTP-тест: <c>разминка 5 мин (45→65%) → 3 × (1 мин 0.95 / 1 мин 0.5) → 5 мин 1.0 / 5 мин 0.5 → 20-мин окно free ride → заминка 5 мин (45%)</c>.
/// FTP = 0.95 × avg(20 мин).
/// </summary>
public static class FtpTest20 {
    public struct Seg {
        public int Sec;
        public double PctA, PctB;        // % FTP на старте/конце сегмента (диапазоны: PctA→PctB)
        public bool Free;                // 20-мин окно теста (free ride)
    }

    /// <summary>
    /// S is a flat segment. R ramps from a to b. F marks the free-ride test window, which has no
    /// target percentages.
    /// </summary>
    static Seg S(int sec, double pct) => new Seg { Sec = sec, PctA = pct, PctB = pct };
    static Seg R(int sec, double a, double b) => new Seg { Sec = sec, PctA = a, PctB = b };
    static Seg F(int sec) => new Seg { Sec = sec, Free = true };

    // Расписание: разминка 5 мин (45→65%), интервалы 1-мин 0.95/0.5 ×3 + 5-мин 1.0/0.5,
    // 20-минное окно free ride, заминка 5 мин.
    public static readonly Seg[] Schedule = {
        R(300, 0.45, 0.65),
        S(60, 0.95), S(60, 0.50), S(60, 0.95), S(60, 0.50), S(60, 0.95), S(60, 0.50),
        S(300, 1.00), S(300, 0.50),
        F(1200),
        S(300, 0.45),                    // заминка
    };

    public const int TestSec = 1200;     // 20-минное окно free ride
    public const double FtpFrac = 0.95;  // FTP = 0.95 × avg(20-min)
    public const int DefaultFtpW = 150;  // без профиля
    public const int MinFtpW = 50;       // меньше — берётся DefaultFtpW

    public static int TestStartSec {
        get {
            var s = 0;
            foreach (var seg in Schedule) {
                // The first Free segment starts the test window. Here that is 300 + 6 × 60 + 600 =
                // 1260 s.
                if (seg.Free) return s;
                s += seg.Sec;
            }
            return s;
        }
    }

    public static int TestEndSec => TestStartSec + TestSec;
    public static int TotalSec {
        get {
            var s = 0;
            // Example: 1260 + 1200 + 300 gives 2760 s in total, with 300 s of cooldown.
            foreach (var seg in Schedule) s += seg.Sec;
            return s;
        }
    }
    public static int CooldownSec => TotalSec - TestEndSec;
    /// <summary>
    /// A profile FTP under 50 W, which includes 0 or none, falls back to 150 W.
    /// </summary>
    public static int BaseFtp(double profileFtpW) => profileFtpW >= MinFtpW ? (int)Math.Round(profileFtpW, MidpointRounding.AwayFromZero) : DefaultFtpW;
    public static int Watts(int ftpW, double pct) => (int)Math.Round(ftpW * pct, MidpointRounding.AwayFromZero);
    /// <summary>
    /// Example: a 20-minute average of 250 W gives 0.95 × 250 = 237.5, which rounds to FTP 238.
    /// </summary>
    public static int FtpFromAvg(double avg20W) => (int)Math.Round(FtpFrac * avg20W, MidpointRounding.AwayFromZero);
}

/// <summary>Среднее мощности по секундам за фиксированное окно [t0,t1) (FTP-тест 20 мин).</summary>
public sealed class WindowAvg {
    readonly double t0, t1;
    double secSum, sum;
    int secCount, seconds;
    long curSec = long.MinValue;

    public WindowAvg(double t0, double t1) { this.t0 = t0; this.t1 = t1; }
    public int Seconds => seconds;
    public double Avg => seconds > 0 ? sum / seconds : 0;
    /// <summary>
    /// Whole seconds collected must be within 2 of the window length: 1198 of 1200.
    /// </summary>
    public bool Complete => seconds >= (int)(t1 - t0) - 2; // допускаем пропуск до 2 с

    public void AddSample(double t, double powerW) {
        // A sample outside [t0, t1) flushes the pending second. The second in progress at t1 is
        // closed by the first sample past the end.
        if (t < t0 || t >= t1) { Flush(); return; }
        var sec = (long)Math.Floor(t);
        if (sec != curSec) { Flush(); curSec = sec; }
        secSum += Math.Max(0, powerW);
        secCount++;
    }

    void Flush() {
        if (curSec != long.MinValue && secCount > 0) { sum += secSum / secCount; seconds++; }
        curSec = long.MinValue;
        secSum = 0;
        secCount = 0;
    }

    /// <summary>
    /// Call Close after the last sample, or the final pending second is left out of Avg and
    /// Seconds.
    /// </summary>
    public void Close() => Flush();
}

public enum FtpProtocol { Full, Lite, TwentyMin }  // TwentyMin = 20-мин FTP-тест
}
