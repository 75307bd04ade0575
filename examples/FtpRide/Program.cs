/*
 * Feeds "t power cadence" lines from stdin through the protocol named in args[0]. The 20-minute
 * protocol only averages power inside its test window. Ramp protocols also track the best minute
 * and pass a three-sample power average, cadence and the current step target to FtpDetector,
 * printing each phase change and stopping at refusal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GarvoRia.Ftp {

/// <summary>
/// Пример: заезд из stdin (<c>t power cadence</c> на строку) через тест FTP выбранного протокола.
/// </summary>
public static class Program {
    public static void Main(string[] args) {
        // Invariant culture makes double.Parse expect '.' decimals and keeps printed numbers in
        // that form whatever the system locale is.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var p = Enum.Parse<FtpProtocol>(args[0]);
        var best = new Best1Min();
        var win = new WindowAvg(FtpTest20.TestStartSec, FtpTest20.TestEndSec);
        var det = new FtpDetector();
        var last3 = new Queue<double>();
        string line;
        while ((line = Console.ReadLine()) != null) {
            var f = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (f.Length < 3) continue;
            double t = double.Parse(f[0]), w = double.Parse(f[1]), cad = double.Parse(f[2]);
            if (p == FtpProtocol.TwentyMin) { win.AddSample(t, w); continue; }
            best.AddSample(t, w);
            last3.Enqueue(w);
            if (last3.Count > 3) last3.Dequeue();
            var m = FtpTest.MinuteAt(t);
            if (m < 1) continue;   // разминка не оценивается
            // Minute 1 uses step 0, so at t = 425 s (minute 2) the Full target is 120 W.
            var target = FtpTest.StepW(p, m - 1);
            var was = det.Phase;
            var now = det.Tick(t, last3.Average(), cad, false, null, target, FtpTest.SinceStepChange(t));
            if (now != was) Console.WriteLine($"{t} s: {now} at {target} W");
            if (now == FtpPhase.Refusal) break;
        }
        if (p != FtpProtocol.TwentyMin) { Console.WriteLine($"best minute {best.Best:0.#} W, FTP {FtpTest.FtpFromBest(best.Best)}"); return; }
        // Close counts the last second, which otherwise stays open waiting for a later sample.
        win.Close();
        Console.WriteLine($"window {win.Avg:0.#} W over {win.Seconds} s");
        Console.WriteLine(win.Complete ? $"FTP {FtpTest20.FtpFromAvg(win.Avg)}" : "window incomplete");
    }
}
}
